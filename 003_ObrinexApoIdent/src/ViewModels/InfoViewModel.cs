/*
 * Shows the device's current status as a picture with a short two-line caption, and offers a
 * command that reopens the last reported error. SetState turns a ProgramState and its IsMeasuring
 * flag into an animation state. GetAnimationString then loads that state's PNG into ImageSource
 * and returns the caption, which SetState stores in Message. A string ValueChangedMessage sent on
 * the default weak-reference messenger can also overwrite Message at any time, so whichever of the
 * two arrives last is what the view shows. Error availability comes from a NotificationManager
 * passed in through AttachNotificationManager; until then HasLastError is false and the command
 * does nothing.
 */
using System;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using IconHelper = Obrinex.GtkExtensions.IconHelper;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.GuiControl;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdent.Services;
using Avalonia.Threading;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class InfoViewModel
        : ObservableRecipient
    {
        /// <summary>
        /// Holds the bitmap last loaded by GetAnimationString. It stays null until SetState first
        /// reaches a handled case.
        /// </summary>
        [ObservableProperty] private Bitmap imageSource;
        /// <summary>
        /// SetState assigns this before it picks a caption, so it changes even for program states
        /// the switch does not handle.
        /// </summary>
        [ObservableProperty] private ProgramState state;
        [ObservableProperty] private bool useAnimation;

        /// <summary>
        /// Null until AttachNotificationManager runs. Every use goes through a null-conditional, so
        /// the view model works without a manager attached.
        /// </summary>
        private NotificationManager notification_manager;
        /// <summary>
        /// Computed with no backing field, so bindings only see a new value when OnPropertyChanged
        /// is raised for it explicitly, which only AttachNotificationManager and its handler do.
        /// </summary>
        public bool HasLastError => notification_manager?.LastErrorArgs != null;

        /// <summary>
        /// The generated ShowLastErrorCommand asks HasLastError whether it may run, but it does not
        /// requery by itself. NotifyCanExecuteChanged has to be called whenever LastErrorArgs
        /// changes.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasLastError))]
        private void ShowLastError()
        {
            // Opening the error is left to the manager. With no manager attached this does
            // nothing.
            notification_manager?.ShowLastError();
        }

        /// <summary>
        /// Initializes a new instance of the InfoViewModel class.
        /// </summary>
        public InfoViewModel()
        {
            // Every ValueChangedMessage<string> on the default messenger replaces Message directly
            // and leaves ImageSource alone, so the caption can differ from the picture until the
            // next SetState. The messenger holds this instance only weakly, so the registration
            // alone does not keep it alive.
            WeakReferenceMessenger.Default.Register<ValueChangedMessage<string>>(this, (_, m) =>
            {
                HandleStatusMessage(m.Value);
            });
        }
        /// <summary>
        /// Stores the manager and subscribes to its change events. Each call adds another handler,
        /// and a manager attached earlier keeps the handler it was given.
        /// </summary>
        public void AttachNotificationManager(NotificationManager nm)
        {
            notification_manager = nm;

            notification_manager.PropertyChanged += (_, e) =>
            {
                // Under the INotifyPropertyChanged convention, a null or empty property name means
                // all properties changed, so it is treated like a change of LastErrorArgs.
                if (e.PropertyName == nameof(NotificationManager.LastErrorArgs) || string.IsNullOrEmpty(e.PropertyName))
                {
                    // Posting to the UI thread makes the binding update and the command
                    // re-evaluation run there, whichever thread raised the event. They run later,
                    // not inside the handler.
                    Dispatcher.UIThread.Post(() =>
                    {
                        this.OnPropertyChanged(nameof(this.HasLastError));
                        // Raised in the same posted action as the HasLastError notification, so
                        // the command's enabled state and any bound indicator update together.
                        this.ShowLastErrorCommand.NotifyCanExecuteChanged();
                    });
                }
            };

            // Raised at once, so a manager that already holds an error is shown without waiting
            // for its next change. The command's enabled state is not refreshed here.
            OnPropertyChanged(nameof(HasLastError));
        }

        /// <summary>
        /// Maps an animation state to an SVG asset path in ImageSourceString and never touches
        /// ImageSource. Several states share one file; for example, all three ReadyFor…Reference
        /// states use ReadyForBlackReference.svg.
        /// </summary>
        private void SetImagePath(IconHelper.AnimationState state)
        {
            switch (state)
            {
                // animations that indicate that the system is working
                case IconHelper.AnimationState.MeasuringCannabis:
                case IconHelper.AnimationState.MeasuringTransflectance:
                case IconHelper.AnimationState.MeasuringTransflectanceAu:
                case IconHelper.AnimationState.MeasuringFluid:
                case IconHelper.AnimationState.MeasuringSolid:
                case IconHelper.AnimationState.MeasuringSolidInsert:
                case IconHelper.AnimationState.MeasuringWhiteReference:
                case IconHelper.AnimationState.MeasuringWhiteInsertReference:
                case IconHelper.AnimationState.MeasuringBlackReference:
                    // Every measuring phase, whatever its kind, shares Progress.svg, while Working
                    // uses Measuring.svg.
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/Progress.svg";
                    break;
                case IconHelper.AnimationState.Working:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/Measuring.svg";
                    break;

                case IconHelper.AnimationState.ReadyForWhiteReference:
                case IconHelper.AnimationState.ReadyForWhiteInsertReference:
                case IconHelper.AnimationState.ReadyForBlackReference:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/ReadyForBlackReference.svg";
                    break;
                
                // animations that indicate data input
                case IconHelper.AnimationState.ReadyForMeasuringCannabis:
                case IconHelper.AnimationState.ReadyForTransflectance:
                case IconHelper.AnimationState.ReadyForTransflectanceAu:
                case IconHelper.AnimationState.ReadyForMeasurementFluid:
                case IconHelper.AnimationState.ReadyForMeasurementSolid:
                case IconHelper.AnimationState.ReadyForMeasurementSolidInsert:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/InputSubstance.svg";
                    break;
                case IconHelper.AnimationState.ReadyForProtocolCreation:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/ReadyForProtocolCreation.svg";
                    break;
                case IconHelper.AnimationState.Saved:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/PositiveIdentification.svg";
                    break;
                case IconHelper.AnimationState.ReadyForSubstanceInput:
                case IconHelper.AnimationState.ReadyForProtocolInput:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/ReadyForSubstanceInput.svg";
                    break;
                case IconHelper.AnimationState.Failure:
                case IconHelper.AnimationState.NoSubstances:
                case IconHelper.AnimationState.SavingFailed:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/NegativeIdentification.svg";
                    break;
                case IconHelper.AnimationState.InternalRecalibration:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/InternalRecalibration.svg";
                    break;
                // Any state not listed, such as ReadyForManualIsolate or NotMeasurable, falls back
                // to the same Measuring.svg that Working uses.
                default:
                    ImageSourceString = $"avares://ApoIdent/Assets/Animation/Measuring.svg";
                    break;
            }
        }

        /// <summary>
        /// Target of the messenger callback. It sets only the caption.
        /// </summary>
        private void HandleStatusMessage(string value)
        {
            Message = value;
        }

        /// <summary>
        /// Caption text. The captions built in GetAnimationString contain a newline that splits
        /// them onto two lines.
        /// </summary>
        [ObservableProperty] private string message = string.Empty;

        [ObservableProperty] private Uri imageSourceUri = new Uri("avares://ApoIdent/Assets/Animation/test.svg");

        /// <summary>
        /// The path held until SetImagePath first runs.
        /// </summary>
        [ObservableProperty] private string imageSourceString = "avares://ApoIdent/Assets/Animation/ReadyForBlackReference.svg";

        [ObservableProperty] private bool useLegacyHelp = true;

        private DateTime last_update = DateTime.MinValue;
        /// <summary>
        /// Builds the asset URI from the enum member's name, so each AnimationState passed here
        /// needs a PNG whose file name matches it exactly. For example, ReadyForBlackReference maps
        /// to Assets/Animation/ReadyForBlackReference.png. A new Bitmap is created on every call.
        /// </summary>
        public Bitmap LoadFromResource(IconHelper.AnimationState state)
        {
            return new Bitmap(AssetLoader.Open(new Uri($"avares://ApoIdent/Assets/Animation/{state.ToString()}.png")));
        }

        /// <summary>
        /// Chooses an animation state for arg.AnimationType. For program states that have both a
        /// measuring and a ready phase, arg.IsMeasuring selects the Measuring variant when true and
        /// the ReadyFor variant when false. ProgramState values not listed leave Message and
        /// ImageSource as they were.
        /// </summary>
        public void SetState(UpdateArgs arg)
        {
            State = arg.AnimationType;

            switch (arg.AnimationType)
            {
                case ProgramState.Working:
                    Message = GetAnimationString(IconHelper.AnimationState.Working);
                    break;
                // Device connection, server connection, registration, measuring, black,
                // identification and quantification failures all share the Failure picture and
                // caption, so the view cannot tell them apart; only State keeps the difference.
                case ProgramState.DeviceConnectionFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.ServerConnectionFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.NoSubstances:
                    Message = GetAnimationString(IconHelper.AnimationState.NoSubstances);
                    break;
                case ProgramState.MeasuringFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.BlackFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.DeviceRegistrationFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.IdentificationSolidFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.IdentificationFluidFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                case ProgramState.QuantificationFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.Failure);
                    break;
                // Trace: MeasuringWhiteInsertReference with IsMeasuring false gives
                // ReadyForWhiteInsertReference. That loads ReadyForWhiteInsertReference.png and
                // sets the caption "Ready for acquiring" above "Insert White Reference".
                case ProgramState.MeasuringWhiteInsertReference:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState
                            .MeasuringWhiteInsertReference);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForWhiteInsertReference);

                    break;
                case ProgramState.SavingFailed:
                    Message = GetAnimationString(IconHelper.AnimationState.SavingFailed);
                    break;
                
                case ProgramState.ReadyForSubstanceInput:
                    Message = GetAnimationString(IconHelper.AnimationState.ReadyForSubstanceInput);
                    break;
                case ProgramState.MeasuringTransflectance:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringTransflectance);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForTransflectance);
                    break;

                case ProgramState.ReadyForProtocolCreation:
                    Message = GetAnimationString(IconHelper.AnimationState.ReadyForProtocolCreation);
                    break;
                case ProgramState.Saved:
                    Message = GetAnimationString(IconHelper.AnimationState.Saved);
                    break;
                case ProgramState.ReadyForProtocolInput:
                    Message = GetAnimationString(IconHelper.AnimationState.ReadyForProtocolInput);
                    break;
                case ProgramState.MeasuringInternalRecalibration:
                    Message = GetAnimationString(IconHelper.AnimationState.InternalRecalibration);
                    break;
                
                case ProgramState.MeasuringWhiteReference:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringWhiteReference);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForWhiteReference);
                    break;
                case ProgramState.MeasuringBlackReference:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringBlackReference);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForBlackReference);
                    break;
                case ProgramState.MeasuringInsert:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringSolidInsert);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForMeasurementSolidInsert);
                    break;
                case ProgramState.MeasuringCannabis:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringCannabis);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForMeasuringCannabis);
                    break;
                case ProgramState.MeasuringFluid:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringFluid);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForMeasurementFluid);
                    break;
                case ProgramState.MeasuringTransflectanceAu:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringTransflectanceAu);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForTransflectanceAu);
                    break;

                case ProgramState.MeasuringSolid:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringSolid);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForMeasurementSolid);
                    break;
                
                // Quantification uses the manual isolate states. Their captions are the same as
                // the solid substance texts; only the PNG differs.
                case ProgramState.MeasuringQuantification:
                    if (arg.IsMeasuring)
                        Message = GetAnimationString(IconHelper.AnimationState.MeasuringManualIsolate);
                    else
                        Message = GetAnimationString(IconHelper.AnimationState.ReadyForManualIsolate);
                    break;

                // NotMeasurable has a single state with no IsMeasuring variant.
                case ProgramState.NotMeasurable:
                    Message = GetAnimationString(IconHelper.AnimationState.NotMeasurable);
                    break;
            }
        }

        /// <summary>
        /// Loads the state's PNG into ImageSource first and then returns the caption, so within
        /// SetState the picture and the text always change together.
        /// </summary>
        private string GetAnimationString(IconHelper.AnimationState state)
        {
            this.ImageSource = this.LoadFromResource(state);

            // Any state without an entry here yields an empty caption, although its image has
            // already been loaded above.
            return state switch
            {
                IconHelper.AnimationState.Working => Obrinex.Unix.Catalog.GetString("System is\nworking"),
                IconHelper.AnimationState.Failure => Obrinex.Unix.Catalog.GetString("Failure"),
                IconHelper.AnimationState.NoSubstances => Obrinex.Unix.Catalog.GetString("No substances\navailable"),
                IconHelper.AnimationState.ReadyForSubstanceInput => Obrinex.Unix.Catalog.GetString("Ready for\nsubstance input"),
                IconHelper.AnimationState.ReadyForProtocolInput => Obrinex.Unix.Catalog.GetString("Ready for\ntest report input"),
                IconHelper.AnimationState.ReadyForProtocolCreation => Obrinex.Unix.Catalog.GetString("Ready for\ntest report generation"),
                IconHelper.AnimationState.Saved => Obrinex.Unix.Catalog.GetString("Report\nsaved"),
                IconHelper.AnimationState.SavingFailed => Obrinex.Unix.Catalog.GetString("Saving failed"),
                IconHelper.AnimationState.InternalRecalibration => Obrinex.Unix.Catalog.GetString("Measurement of the\ninternal references"),
                IconHelper.AnimationState.ReadyForTransflectance or IconHelper.AnimationState.ReadyForTransflectanceAu => Obrinex.Unix.Catalog.GetString("Ready for\ntransflectance"),
                IconHelper.AnimationState.MeasuringTransflectance or IconHelper.AnimationState.MeasuringTransflectanceAu => Obrinex.Unix.Catalog.GetString("Acquiring\ntransflectance"),
                IconHelper.AnimationState.ReadyForMeasurementFluid => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nfluid substance"),
                IconHelper.AnimationState.MeasuringFluid => Obrinex.Unix.Catalog.GetString("Acquiring\nfluid substance"),
                IconHelper.AnimationState.ReadyForMeasurementSolid => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nsolid substance"),
                IconHelper.AnimationState.ReadyForManualIsolate => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nsolid substance"),
                IconHelper.AnimationState.MeasuringSolid => Obrinex.Unix.Catalog.GetString("Acquiring\nsolid substance"),
                IconHelper.AnimationState.ReadyForMeasuringCannabis => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nCannabis flower"),
                IconHelper.AnimationState.MeasuringCannabis => Obrinex.Unix.Catalog.GetString("Acquiring\nCannabis flower"),
                IconHelper.AnimationState.MeasuringManualIsolate => Obrinex.Unix.Catalog.GetString("Acquiring\nsolid substance"),
                IconHelper.AnimationState.ReadyForMeasurementSolidInsert => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nInsert Substance"),
                IconHelper.AnimationState.MeasuringSolidInsert => Obrinex.Unix.Catalog.GetString("Acquiring\nInsert Substance"),
                IconHelper.AnimationState.ReadyForWhiteReference => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nWhite Reference"),
                IconHelper.AnimationState.MeasuringWhiteReference => Obrinex.Unix.Catalog.GetString("Acquiring\nWhite Reference"),
                IconHelper.AnimationState.ReadyForWhiteInsertReference => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nInsert White Reference"),
                IconHelper.AnimationState.MeasuringWhiteInsertReference => Obrinex.Unix.Catalog.GetString("Acquiring White\nInsert Reference"),
                IconHelper.AnimationState.ReadyForBlackReference => Obrinex.Unix.Catalog.GetString("Ready for acquiring\nBlack Reference"),
                IconHelper.AnimationState.MeasuringBlackReference => Obrinex.Unix.Catalog.GetString("Acquiring\nBlack Reference"),
                IconHelper.AnimationState.NotMeasurable => Obrinex.Unix.Catalog.GetString("Substance\nis not measurable"),
                _ => string.Empty
            };
        }
    }
}
