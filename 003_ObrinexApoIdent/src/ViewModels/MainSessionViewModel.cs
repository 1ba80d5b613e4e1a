/*
 * Mirrors the state of an AppControl into observable properties for the substance, sample,
 * measuring, result and report sections of the main session screen. Update receives UpdateArgs
 * and, for each section whose UpdateCategory is not None, runs that section's refreshers according
 * to the flags set. SetAppControl must run before Update or any command, because almost every
 * member dereferences control or notification_manager. Commands forward user actions to AppControl
 * and turn any exception into an info dialog. Substance search rebuilds Substances from the
 * catalog, filters it into FilteredSubstances as SearchPhrase changes, and validates the typed
 * name, awaiting a save-reminder dialog when the current report blocks a new task.
 */
using Avalonia.Threading;
using Obrinex.ApoIdent.Controls;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.GuiControl;
using GuiControl = Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.SectionManager.Result;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Unix;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.ViewModels;

public partial class MainSessionViewModel : ObservableValidator
{
    [ObservableProperty]
    private string testConnected = "Connected2";

    /// <summary>
    /// Set by SetSubstanceSensitives from the quit, visible-substances, busy and referencing
    /// checks.
    /// </summary>
    [ObservableProperty]
    private bool isSubstanceEnabled;

    /// <summary>
    /// Needs the same checks as IsSubstanceEnabled plus a complete substance selection.
    /// </summary>
    [ObservableProperty]
    private bool isSubstanceDeleteEnabled;

    [ObservableProperty]
    private bool isSampleViewEnabled;

    /// <summary>
    /// Computed in SetMeasuringSensitives and also gates the HasValidation result there.
    /// </summary>
    [ObservableProperty]
    private bool isMeasuringEnabled;

    [ObservableProperty]
    private bool isResultEnabled;

    /// <summary>
    /// Written by SetTestReportSectionState, which also derives the print-label and save flags from
    /// the same value.
    /// </summary>
    [ObservableProperty]
    private bool isTestReportSectionEnabled;

    /// <summary>
    /// True only when the report section is enabled and control.LabelPrinterSettings reports a
    /// printer.
    /// </summary>
    [ObservableProperty]
    private bool isPrintLabelButtonEnabled;

    /// <summary>
    /// Stays false unless measuring is enabled and TestSubstance has a classification whose type is
    /// not DifferentRestrictedSimilarity.
    /// </summary>
    [ObservableProperty]
    private bool hasValidation = false;

    /// <summary>
    /// Every change, including the one made when SetResultCommentEntry loads text from
    /// ResultManager, is written back through control.SetComment.
    /// </summary>
    [ObservableProperty]
    private string resultComment;

    /// <summary>
    /// Read once in SetAppControl from the profile's protocol-region flag, and not refreshed
    /// afterwards in this class.
    /// </summary>
    [ObservableProperty]
    private bool isDachRegion = false;

    /// <summary>
    /// False when the profile supports the Switzerland report country, true otherwise; set once in
    /// SetAppControl.
    /// </summary>
    [ObservableProperty]
    private bool allSampleFieldsVisible;

    /// <summary>
    /// Chosen in SetMeasuringButton from the measuring state and, for fluid, solid and insert
    /// states, from TestSubstance's classification type.
    /// </summary>
    [ObservableProperty]
    private MeasurementMode measuringMode;

    /// <summary>
    /// Holds inline &lt;b&gt; markup around the test id, or an empty string when there is no id.
    /// </summary>
    [ObservableProperty]
    private string testIdRichText;

    /// <summary>
    /// Field initializers run before the constructor body, so the service is resolved on
    /// construction; GetRequiredService throws if StateMachineService is not registered.
    /// </summary>
    private StateMachineService state_machine_service = App.ServiceProvider.GetRequiredService<StateMachineService>();
    /// <summary>
    /// Used in the messenger handler to remove each pending action once it has been handled.
    /// </summary>
    private readonly ActionManagement action_management;
    /// <summary>
    /// Null until SetAppControl is called; nearly every member reads it without a null check.
    /// </summary>
    private AppControl control;
    private NotificationManager notification_manager;

    public MainSessionViewModel(ActionManagement action_management)
    {
        this.action_management = action_management;

        // WeakReferenceMessenger references the recipient weakly, so this registration does not
        // keep the view model alive. Messages whose CallerFunction matches neither case are
        // ignored and not deleted from action_management.
        WeakReferenceMessenger.Default.Register<MainSessionViewModel, ValueChangedMessage<PendingAction>>(this, (_, m) =>
        {
            switch (m.Value.CallerFunction)
            {
                // This path does not set is_substance_clear_activ, so clearing SearchPhrase runs
                // UpdateFilterSubstances with an empty string and the filtered list goes back to
                // all of Substances.
                case "ClearSubstanceSelection":
                    TestSubstance = null;
                    SearchPhrase = string.Empty;
                    control.ClearSubstanceSelection();
                    // The old sample view model is detached before it is dropped, so its Update
                    // handler no longer hangs on control.UpdateGuiNeeded.
                    DetachCurrentSampleViewModel();
                    SampleViewModel = null;
                    // Deleted only after the handling steps succeed; if one of them throws, the
                    // pending action stays registered.
                    action_management.DeletePending(m.Value);
                    break;
                case "ChangeModelClass":
                    control.StartChangeModelClass();
                    action_management.DeletePending(m.Value);
                    break;
            }
        });
    }

    /// <summary>
    /// Writes the message to the console, then queues an info dialog that carries the exception.
    /// notification_manager must already be set by SetAppControl.
    /// </summary>
    private void ShowErrorMessage(Exception exception)
    {
        Console.WriteLine(exception.Message);
        notification_manager.AddMessage(new()
        {
            AnimationType = ProgramState.None,
            DialogArgs = new()
            {
                Message = exception.Message,
                Title = Catalog.GetString("Error"),
                StandardDialogType = GuiExtensions.Dialog.StandardDialogType.InfoDialog,
                WriteErrorToConsole = true,
                Exception = exception
            }
        });
    }

    /// <summary>
    /// Like the other commands here, the control call is wrapped so a failure becomes an error
    /// dialog and never propagates into the command infrastructure.
    /// </summary>
    [RelayCommand]
    private void ShowPcaRanking()
    {
        try
        {
            control.ShowResultRatingList();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void ShowResultPlot()
    {
        try
        {
            control.ShowNirResultPlot();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// Must be called before Update or any command. Each call creates a new
    /// BAKDesignationControlViewModel bound to the given control, replacing the previous one, and
    /// reads the region flags once.
    /// </summary>
    public void SetAppControl(AppControl control, NotificationManager notification_manager)
    {
        this.control = control;

        BakViewModel = new BAKDesignationControlViewModel(this.control);
        this.notification_manager = notification_manager;

        IsDachRegion = control.ProfileManager.IsGermanProtocolRegion;
        AllSampleFieldsVisible = !control.ProfileManager.IsSupportedCountry(ReportCountryType.Switzerland);
    }

    /// <summary>
    /// Sections are checked independently and in a fixed order. Substance runs before measuring, so
    /// SetMeasuringSensitives and SetMeasuringButton read the TestSubstance that the substance
    /// update has just selected in the same call.
    /// </summary>
    public void Update(UpdateArgs args)
    {
        // The connection reset runs first, so later section updates in the same call start from a
        // cleared substance and sample view model.
        if (args.AnimationType == ProgramState.ConnectionLost)
        {
            ResetUiOnLostDeviceConnection();
        }

        if (args.Substance != GuiControl.UpdateCategory.None)
        {
            UpdateSubstanceSection(args);
        }

        if (args.Specimen != GuiControl.UpdateCategory.None)
        {
            UpdateSpecimenSection(args);
        }

        if (args.Measuring != GuiControl.UpdateCategory.None)
        {
            UpdateMeasuringSection(args);
        }

        if (args.Result != GuiControl.UpdateCategory.None)
        {
            UpdateResultSection(args);
        }

        if (args.Protocol !=  GuiControl.UpdateCategory.None)
        {
            UpdateProtocolSection(args);
        }
    }

    /// <summary>
    /// Clears only UI state; unlike the clear commands it does not call
    /// control.ClearSubstanceSelection. The guard flag is not set, so clearing SearchPhrase
    /// refilters to the full list.
    /// </summary>
    private void ResetUiOnLostDeviceConnection()
    {
        DetachCurrentSampleViewModel();
        SampleViewModel = null;
        TestSubstance = null;     
        SearchPhrase = string.Empty;
    }

    #region Section protocol

    [ObservableProperty]
    private bool isMeasuringWithSampleInsertVisible;

    [ObservableProperty]
    private bool isRecalibrationTimerActive;

    /// <summary>
    /// Filled only from UpdateArgs.RecalibrationTimeLeft when a measuring update carries the
    /// SpecialCases flag.
    /// </summary>
    [ObservableProperty]
    private string recalibrationTimerValue;

    [RelayCommand]
    private void SaveReport()
    {
        try
        {
            control.SaveProtocol();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void ShowReport()
    {
        try
        {
            control.ShowProtocol();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void PrintReport()
    {
        try
        {
            control.PrintProtocol();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void AppendReport()
    {
        try
        {
            control.AppendProtocol();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void PrintLabel()
    {
        try
        {
            control.LabelPrintProtocol();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// The previous error in the notification manager is cleared before the cycle is started, so an
    /// earlier failure is not shown alongside the new cycle.
    /// </summary>
    [RelayCommand]
    private async Task StartMeasuring()
    {
        try
        {
            notification_manager.ClearLastError();
            control.StartMeasuringCycleByGuiButton(true);
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// Protocol is a flag set, so one update can carry both Sensitives and SetValues; each flag is
    /// tested on its own.
    /// </summary>
    private void UpdateProtocolSection(UpdateArgs update_args)
    {
        if (update_args.Protocol.HasFlag(GuiControl.UpdateCategory.Sensitives))
        {
            SetTestReportSectionState();
        }

        if (update_args.Protocol.HasFlag(GuiControl.UpdateCategory.SetValues))
        {
            SetTestId();
        }
    }

    /// <summary>
    /// Example: not quitting, not busy, protocol manager completed, not referencing, report not yet
    /// saved and no printer gives section enabled, save visible and print label disabled.
    /// </summary>
    private void SetTestReportSectionState()
    {
        bool sensitive = !control.GlobalStates.QuitRequested &&
                         !control.GlobalStates.Busy && control.ProtocolManagerCompleted &&
                         !control.MeasurementManager.IsReferencing;

        IsTestReportSectionEnabled = sensitive;
        // Reads IsTestReportSectionEnabled right after it was assigned, so it equals sensitive
        // combined with HasPrinter.
        IsPrintLabelButtonEnabled = IsTestReportSectionEnabled && control.LabelPrinterSettings.HasPrinter;
        IsSaveVisible = sensitive && !control.ProtocolManager.IsProtocolSaved;
    }

    /// <summary>
    /// Example: an id of X7 gives the translated "Test ID:" text followed by "
    /// &lt;b&gt;X7&lt;/b&gt;"; a null or empty id clears the text.
    /// </summary>
    private void SetTestId()
    {
        string test_id = control.MeasurementManager.GetTestId();

        if (string.IsNullOrEmpty(test_id))
        {
            TestIdRichText = string.Empty;
            return;
        }

        TestIdRichText = Catalog.GetString("Test ID:") + " <b>" + test_id + "</b>";
    }

    /// <summary>
    /// Calls AbortReferencing; the cancel button is only made visible for the three
    /// reference-measuring states in SetMeasuringButton.
    /// </summary>
    [RelayCommand]
    private void AbortMeasuring()
    {       
        try
        {
            control.AbortReferencing();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    #endregion Section protocol

    #region Section Measurement

    [ObservableProperty]
    private string measuringMessage;

    /// <summary>
    /// Starts on the negative-identification image until SetResultImage picks one from the
    /// evaluation.
    /// </summary>
    [ObservableProperty]
    private string imageSourceString = "avares://ApoIdent/Assets/Animation/NegativeIdentification.svg";

    [ObservableProperty]
    private bool isMeasuringWithSampleInsertActive;

    /// <summary>
    /// Reset to false on every SetMeasuringButton call and set true only for the white,
    /// insert-white and black reference states.
    /// </summary>
    [ObservableProperty]
    private bool isCancelMeasuringVisible;

    /// <summary>
    /// The values step calls four setters in sequence; SpecialCases is handled separately because
    /// it needs the timer text from the update arguments.
    /// </summary>
    private void UpdateMeasuringSection(UpdateArgs update_arg)
    {
        if (update_arg.Measuring.HasFlag(GuiControl.UpdateCategory.Sensitives))
        {
            SetMeasuringSensitives();
        }

        if (update_arg.Measuring.HasFlag(GuiControl.UpdateCategory.SetValues))
        {
            SetMeasuringButton();
            SetMeasuringTimeLabel();
            SetMeasuringTimeOutputLabel();
            SetMeasuringSampleInsertToggleButton();
        }

        if (update_arg.Measuring.HasFlag(GuiControl.UpdateCategory.SpecialCases))
        {
            SetMeasuringTimeOutputLabel(update_arg);
        }
    }

    /// <summary>
    /// Measuring is allowed only when not quitting, not busy, the substance selection is complete,
    /// the selected substance is measurable, and the protocol manager's data exchange has not
    /// succeeded.
    /// </summary>
    private void SetMeasuringSensitives()
    {
        IsMeasuringEnabled = !control.GlobalStates.QuitRequested &&
                             !control.GlobalStates.Busy &&
                             control.SubstanceManager.IsComplete &&
                             control.SubstanceManager.SubstancesCatalog.IsSelectedSubstanceNirMeasurable &&
                            !control.ProtocolManagerDataExchangeSuccess;
        
        // The null-conditional chain yields null when either TestSubstance or its Classification
        // is null, and both cases turn HasValidation off.
        if (TestSubstance?.Classification == null || !IsMeasuringEnabled)
        {
            HasValidation = false;
            return;
        }

        // Example: measuring enabled and classification type DifferentRestrictedSimilarity gives
        // false; any other classification type gives true.
        HasValidation = TestSubstance.Classification.ClassificationType != ClassificationType.DifferentRestrictedSimilarity;
    }

    /// <summary>
    /// The cancel flag and message are reset first, while MeasuringMode keeps its previous value
    /// when the state matches none of the branches below.
    /// </summary>
    private void SetMeasuringButton()
    {
        IsCancelMeasuringVisible = false;
        ProgramState measuring_state = control.MeasurementManager.GetMeasuringState();
        MeasuringMessage = string.Empty;

        if (measuring_state == ProgramState.None)
        {
            MeasuringMode = MeasurementMode.Default;
            MeasuringMessage = string.Empty;
        }
        else if (measuring_state == ProgramState.NotMeasurable)
        {
            MeasuringMode = MeasurementMode.Error;
            MeasuringMessage = Catalog.GetString("The substance cannot be measured by Apo-Ident.");
        }
        else if (measuring_state == ProgramState.MeasuringWhiteReference)
        {
            MeasuringMode = MeasurementMode.WhiteReference;
            MeasuringMessage = Catalog.GetString("Please apply the White Reference.");
            IsCancelMeasuringVisible = true;
        }
        else if (measuring_state == ProgramState.MeasuringWhiteInsertReference)
        {
            MeasuringMode = MeasurementMode.WhiteReferenceSi;
            MeasuringMessage = Catalog.GetString("Please apply the Sample Insert White Reference.");
            IsCancelMeasuringVisible = true;
        }
        else if (measuring_state == ProgramState.MeasuringBlackReference)
        {
            MeasuringMode = MeasurementMode.BlackReference;
            MeasuringMessage = Catalog.GetString("Please apply the Black Reference.");
            IsCancelMeasuringVisible = true;
        }
        else if (measuring_state == ProgramState.MeasuringTransflectance || measuring_state == ProgramState.MeasuringTransflectanceAu)
        {
            // Both transflectance states share the message and differ only in the mode chosen.
            if (measuring_state == ProgramState.MeasuringTransflectance)
                MeasuringMode = MeasurementMode.Transflectance;
            else
                MeasuringMode = MeasurementMode.TransflectanceAu;
            MeasuringMessage = Catalog.GetString("Place the Transflectance Insert feet facing down in an empty sample container and use them for the next measurement too.");
        }
        else if (measuring_state == ProgramState.MeasuringFluid)
        {
            // The multi variants are chosen only when a TestSubstance exists and its
            // classification type is DifferentRestrictedSimilarity; with no TestSubstance the
            // plain Liquid mode is used.
            if (TestSubstance != null && TestSubstance.Classification.ClassificationType == ClassificationType.DifferentRestrictedSimilarity)
                MeasuringMode = MeasurementMode.LiquidMulti;
            else
                MeasuringMode = MeasurementMode.Liquid;
            MeasuringMessage = Catalog.GetString("Please use the same Transflectance Insert and sample container for the Transflectance Reference measurement and your substance measurement.");
        }
        else if (measuring_state == ProgramState.MeasuringSolid)
        {
            if (TestSubstance != null && TestSubstance.Classification.ClassificationType == ClassificationType.DifferentRestrictedSimilarity)
                MeasuringMode = MeasurementMode.SolidMulti;
            else
                MeasuringMode = MeasurementMode.Solid;
            MeasuringMessage = Catalog.GetString("Place the selected substance on the device.");
        }
        else if (measuring_state == ProgramState.MeasuringCannabis)
        {
            MeasuringMode = MeasurementMode.Cannabis;
            MeasuringMessage = Catalog.GetString("Place the selected substance on the device.");
        }
        else if (measuring_state == ProgramState.MeasuringQuantification)
        {
            MeasuringMode = MeasurementMode.Quantification;
            MeasuringMessage = Catalog.GetString("Place the selected substance on the device.");
        }
        else if (measuring_state == ProgramState.MeasuringInsert)
        {
            // Same classification-type choice as the fluid and solid states, mapped to the
            // sample-insert modes.
            if (TestSubstance != null && TestSubstance.Classification.ClassificationType == ClassificationType.DifferentRestrictedSimilarity)
                MeasuringMode = MeasurementMode.SolidMultiSi;
            else
                MeasuringMode = MeasurementMode.SolidSi;
            MeasuringMessage = Catalog.GetString("Place the sample insert container with your selected substance on the device.");
        }
    }

    private void InitAdvices()
    {

    }

    /// <summary>
    /// Only mirrors whether the recalibration timer runs; the remaining time arrives through the
    /// SpecialCases overload.
    /// </summary>
    private void SetMeasuringTimeLabel()
    {
        IsRecalibrationTimerActive = control.MeasurementManager.IsRecalibrationTimerActive;
    }

    private void SetMeasuringTimeOutputLabel()
    {
        IsRecalibrationTimerActive = control.MeasurementManager.IsRecalibrationTimerActive;
    }

    private void SetMeasuringTimeOutputLabel(UpdateArgs arg)
    {
        RecalibrationTimerValue = arg.RecalibrationTimeLeft;
    }

    /// <summary>
    /// Hidden and switched off while the substance selection is incomplete; otherwise visibility
    /// follows CanMeasureInsert and the toggle state follows the finder.
    /// </summary>
    private void SetMeasuringSampleInsertToggleButton()
    {
        if (!control.SubstanceManager.IsComplete)
        {
            IsMeasuringWithSampleInsertVisible = false;
            IsMeasuringWithSampleInsertActive = false;
            return;
        }

        IsMeasuringWithSampleInsertVisible = control.MeasurementManager.CanMeasureInsert();
        // The generated setter calls OnIsMeasuringWithSampleInsertActiveChanged only when the
        // value differs, so copying the finder state back calls ChangeFinder only after the toggle
        // and finder disagreed.
        IsMeasuringWithSampleInsertActive = control.MeasurementManager.Finder.IsInsertActive;
    }

    /// <summary>
    /// Runs both for user toggles and for programmatic writes from
    /// SetMeasuringSampleInsertToggleButton, including the reset to false when the selection is
    /// incomplete.
    /// </summary>
    partial void OnIsMeasuringWithSampleInsertActiveChanged(bool oldValue, bool newValue)
    {
        control.ChangeFinder(newValue);
    }

    #endregion Section Measurement

    #region Section Result

    [ObservableProperty]
    private bool isResultVisible;

    [ObservableProperty]
    private bool isSuggestionVisible;

    [ObservableProperty]
    private bool isQuantifierModeEnable;

    [ObservableProperty]
    private bool isSaveVisible;

    [ObservableProperty]
    private string resultNameText;

    [ObservableProperty]
    private string classificatorName;

    [ObservableProperty]
    private string resultText;

    [ObservableProperty]
    private string resultRating;

    [ObservableProperty]
    private string additionTestText = string.Empty;
    [ObservableProperty]
    private string resultAdditionTestToolTipText = string.Empty;

    [ObservableProperty]
    private string additionalTestTextValue;

    [ObservableProperty]
    private string content1LabelText;

    [ObservableProperty]
    private string content2LabelText;

    [ObservableProperty]
    private bool isGenericQuantifierModeEnable;

    /// <summary>
    /// Holds a GenericResultViewModel in either quantifier mode and null otherwise; see
    /// SetResultViewModel.
    /// </summary>
    [ObservableProperty]
    private ObservableValidator resultViewModel;

    /// <summary>
    /// Uses ResultComment, which already holds newValue when this callback runs.
    /// </summary>
    partial void OnResultCommentChanged(string oldValue, string newValue)
    {
        control.SetComment(ResultComment);
    }

    /// <summary>
    /// SetValues refreshes every result output in one pass; Sensitives only toggles IsResultEnabled
    /// from control.IsResultSectionSensitive.
    /// </summary>
    private void UpdateResultSection(UpdateArgs update_arg)
    {
        if (update_arg.Result.HasFlag(GuiControl.UpdateCategory.Sensitives))
        {
            SetResultSensitives();
        }

        if (update_arg.Result.HasFlag(GuiControl.UpdateCategory.SetValues))
        {
            SetResultClassificationOutputLabel();
            SetResultNirOutputLabel();
            SetResultRatingOutputLabel();
            SetResultCommentEntry();
            SetResultAdditionalTestLinkLabel();
            SetResultAdditionalTestOutputLabel();
            SetResultSuggestionLinkLabel();
            SetResultImage();
            SetQuantifierModeResult();
        }
    }

    private void SetResultSensitives()
    {
        IsResultEnabled = control.IsResultSectionSensitive;
    }

    [RelayCommand]
    private void ShowAdditionalTestRecommendation()
    {
        try
        {
            control.ShowAdditionalTestRecommendation();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    private void SetResultClassificationOutputLabel()
    {
        ResultNameText = control.ResultManager.GetClassificationName(false);
    }

    private void SetResultNirOutputLabel()
    {
        ResultText = control.ResultManager.GetNirResultText(false);
    }

    private void SetResultRatingOutputLabel()
    {
        ResultRating = control.ResultManager.GetNirRatingText(true);
    }

    private void SetResultCommentEntry()
    {
        ResultComment = control.ResultManager.GetCommentText();
    }

    /// <summary>
    /// The generated IsAdditionalTestMandatory property is refreshed together with the
    /// additional-test text.
    /// </summary>
    [ObservableProperty]
    public bool isAdditionalTestMandatory = false;

    private void SetResultAdditionalTestLinkLabel()
    {
        AdditionTestText = control.ResultManager.GetAdditionalTestLabelName();
        ResultAdditionTestToolTipText = control.ResultManager.GetAdditionalTestLabelTooltip();
    }

    private void SetResultAdditionalTestOutputLabel()
    {
        AdditionalTestTextValue = control.ResultManager.GetAdditionalTestText();
        IsAdditionalTestMandatory = control.IsResultSectionAdditionalTestMandatory;   
    }

    private void SetResultSuggestionLinkLabel()
    {
        IsSuggestionVisible = control.ResultManager.HasSuggestion();
    }

    /// <summary>
    /// Computed on every read and not observable, so bindings are not notified when it changes.
    /// True when the catalog's analysis type is Quantification or only the quantifier module is
    /// available.
    /// </summary>
    public bool IsQuantifierMode
    {
        get => (control.SubstanceManager.SubstancesCatalog.AnalysisType == AnalysisModule.AnalysisType.Quantification) ||
               control.GlobalStates.IsOnlyQuantifierModuleAvailable;
    }
    
    /// <summary>
    /// False as soon as the catalog, model class or application in the chain is null; true only
    /// when a sample form is present.
    /// </summary>
    public bool IsGenericQuantifierMode
    {
        get => control.SubstanceManager.SubstancesCatalog?.ModelClass?.PlsnApplication?.SampleForm != null;
    }

    /// <summary>
    /// Only result counts of 0, 1 and 2 have cases. Example: one report result puts its HTML text
    /// in the first label and clears the second; two results fill both labels in list order.
    /// </summary>
    private void SetQuantifierModeResult()
    {
        #region PLSN block

        var result = control.ResultManager.QuantificationResult.ReportResults;

        switch (result.Count)
        {
            case 0:
                Content1LabelText = string.Empty;
                Content2LabelText = string.Empty;
                break;

            case 1:
                Content1LabelText = result[0].HtmlDispayResult;
                Content2LabelText = string.Empty;
                break;

            case 2:
                Content1LabelText = result[0].HtmlDispayResult;
                Content2LabelText = result[1].HtmlDispayResult;
                break;
        }
        #endregion    
    }

    /// <summary>
    /// Returns early in quantifier mode, leaving IsResultVisible and the image as they were.
    /// Undefined hides the result; positive and negative show it with the matching image.
    /// </summary>
    private void SetResultImage()
    {
        if (IsQuantifierMode)
        {
            return;
        }
        switch (control.ResultManager.GetNirEvaluation())
        {
            case ResultManager.NirEvaluation.Undefined:
                IsResultVisible = false;
                break;

            case ResultManager.NirEvaluation.PositiveIdentification:
                IsResultVisible = true;
                ImageSourceString = "avares://ApoIdent/Assets/Animation/PositiveIdentification.svg";
                break;

            case ResultManager.NirEvaluation.NegativeIdentification:
                IsResultVisible = true;
                ImageSourceString = "avares://ApoIdent/Assets/Animation/NegativeIdentification.svg";
                break;

            default:
                // Any other evaluation value throws; nothing in this class catches it, so it
                // leaves Update.
                throw new NotSupportedException($"Unknown NirEvaluation: {control.ResultManager.GetNirEvaluation()}");
        }
    }

    #endregion Section Result

    #region Section Sample

    [ObservableProperty]
    private bool isSubstanceClassifierChangeAvailable;

    [ObservableProperty]
    private bool isExtendedSubstanceInfoAvailable;

    [ObservableProperty]
    private ObservableCollection<string> producerEntries = new();

    [ObservableProperty]
    private ObservableValidator sampleViewModel;

    [ObservableProperty]
    private Substance testSubstance;

    [ObservableProperty]
    private Substance searchSubstance;

    [ObservableProperty]
    private BAKMarkingState currentBAKMarkingState;

    [ObservableProperty]
    private BAKDesignationControlViewModel bakViewModel;
    /// <summary>
    /// An existing GenericResultViewModel is kept so its subscription and state survive repeated
    /// substance updates; any other case detaches the current one before replacing or clearing it.
    /// </summary>
    private void SetResultViewModel()
    {
        if(IsGenericQuantifierMode || IsQuantifierMode)
        {
            if (ResultViewModel is GenericResultViewModel)
                return;
            DetachCurrentResultViewModel();
            ResultViewModel = new GenericResultViewModel(control);
        }
        else
        {
            DetachCurrentResultViewModel();
            ResultViewModel = null;
        }
    }

    /// <summary>
    /// Removes the view model's Update handler from control.UpdateGuiNeeded; removing a handler
    /// that is not attached leaves the event unchanged.
    /// </summary>
    private void DetachCurrentResultViewModel()
    {
        if (ResultViewModel is GenericResultViewModel generic)
            control.UpdateGuiNeeded -= generic.Update;
    }
    
    private void ResetResultViewModel()
    {
        DetachCurrentResultViewModel();
        ResultViewModel = null;
    }

    /// <summary>
    /// SpecialCases runs validation, controls and values together, in that order, regardless of the
    /// other flags.
    /// </summary>
    private void UpdateSpecimenSection(UpdateArgs update_arg)
    {
        if (update_arg.Specimen.HasFlag(GuiControl.UpdateCategory.Sensitives))
        {
            UpdateSampleSectionControls();
        }

        if (update_arg.Specimen.HasFlag(GuiControl.UpdateCategory.ValidStates))
        {
            ValidateSampleSection();
        }

        if (update_arg.Specimen.HasFlag(GuiControl.UpdateCategory.SetValues))
        {
            UpdateSampleSectionValues();
        }

        if (update_arg.Specimen.HasFlag(GuiControl.UpdateCategory.SpecialCases))
        {
            ValidateSampleSection();
            UpdateSampleSectionControls();
            UpdateSampleSectionValues();
        }
    }

    private void ValidateSampleSection()
    {

    }

    private void SetSpecimenGracePeriodCombobox()
    {

    }

    /// <summary>
    /// True whenever the device connection succeeded. Without a connection it is true only when
    /// not-measurable data exists and the current profile reports visible substances; a missing
    /// profile gives false.
    /// </summary>
    private bool HasVisibleSubstances
    {
        get
        {
            if (!control.GlobalStates.ConnectionSuccess)
            {
                if (control.GlobalStates.HasNotMeasurableData)
                {
                    return control.ProfileManager?.CurrentProfile?.HasVisibleSubstances ?? false;
                }

                return false;
            }

            return true;
        }
    }

    private void UpdateSampleSectionControls()
    {
    }
    
    /// <summary>
    /// Nothing happens until the selection is complete. Generic quantifier mode takes precedence,
    /// then quantifier mode, then identifier mode, and each branch keeps an existing view model of
    /// the same type instead of recreating it.
    /// </summary>
    private void SetSampleViewModel()
    {
        if (!control.SubstanceManager.IsComplete)
            return;

        if (IsGenericQuantifierMode)
        {
            // For the model class with this id the generic branch is skipped and the method falls
            // through to the quantifier check below.
            if (control.SubstanceManager.SubstancesCatalog?.ModelClass?.Id != "PLSA_001")
            {
                // Returning here also leaves the two mode flags untouched, so they keep the values
                // set when this view model was created.
                if (SampleViewModel is GenericSampleViewModel)
                    return;

                DetachCurrentSampleViewModel();
                SampleViewModel = new GenericSampleViewModel(control);
                IsGenericQuantifierModeEnable = true;
                IsQuantifierModeEnable = false;
                return;
            }
        }
        if (IsQuantifierMode)
        {
            if (SampleViewModel is QuantifierSampleViewModel)
                return;

            DetachCurrentSampleViewModel();
            SampleViewModel = new QuantifierSampleViewModel(control);
            IsQuantifierModeEnable = true;
            IsGenericQuantifierModeEnable = false;
        }
        else
        {
            if (SampleViewModel is IdentifierSampleViewModel)
                return;

            DetachCurrentSampleViewModel();
            SampleViewModel = new IdentifierSampleViewModel(control);
            IsQuantifierModeEnable = false;
            IsGenericQuantifierModeEnable = false;
        }
    }

    /// <summary>
    /// Unsubscribes by concrete type; a null or other SampleViewModel matches no case and nothing
    /// is removed.
    /// </summary>
    private void DetachCurrentSampleViewModel()
    {
        switch (SampleViewModel)
        {
            case GenericSampleViewModel generic: control.UpdateGuiNeeded -= generic.Update; break;
            case QuantifierSampleViewModel quantifier: control.UpdateGuiNeeded -= quantifier.Update; break;
            case IdentifierSampleViewModel identifier: control.UpdateGuiNeeded -= identifier.Update; break;
        }
    }

    /// <summary>
    /// Besides dropping the view model, clears both mode flags so no quantifier layout stays
    /// enabled without a selection.
    /// </summary>
    private void ResetSampleViewModel()
    {
        DetachCurrentSampleViewModel();
        SampleViewModel = null;
        IsQuantifierModeEnable = false;
        IsGenericQuantifierModeEnable = false;
    }

    private void UpdateSampleSectionValues()
    {
    }

    private void SetSpecimenVisibilities()
    {
    }

    /// <summary>
    /// Returns false while a clear or another validation holds the guard, or while the drop-down is
    /// open. Otherwise it maps the text to a substance, may await the unsaved-report dialog, and
    /// always leaves SearchPhrase showing the selected name or empty.
    /// </summary>
    public async Task<bool> ValidateSelectedText(string selected_substance)
    {
        if (is_substance_clear_activ || IsSubstanceSelectionDropDownOpen)
            return false;
        // Selecting the placeholder entry never selects anything; the box is restored to the
        // current substance name.
        if (selected_substance == DEFAULT_ENTRY)
        {
            // The guard stops the SearchPhrase change below from refiltering the list.
            is_substance_clear_activ = true;
            if(TestSubstance != null)
                SearchPhrase = TestSubstance.PrimaryDefaultName;
            else
                SearchPhrase = string.Empty;
            is_substance_clear_activ = false;
            return false;
        }
        try
        {
            // First case-insensitive match on the primary name; entries with a null name are
            // skipped.
            var test_substance = Substances.FirstOrDefault(s => s.PrimaryDefaultName != null && string.Equals(s.PrimaryDefaultName, selected_substance, StringComparison.OrdinalIgnoreCase));

            if (test_substance != null)
            {
                // Compares stored names, so typing abc while ABC is selected finds ABC, skips
                // reselection, and only rewrites SearchPhrase to ABC.
                if (TestSubstance == null || TestSubstance.PrimaryDefaultName != test_substance.PrimaryDefaultName)
                {
                    if (!control.ProtocolManager.CanStartNewTask())
                    {
                        // While the dialog is open the guard makes further validations return
                        // false and stops search text changes from refiltering.
                        is_substance_clear_activ = true;
                        // The completion source turns the dialog's result callback into something
                        // this method can await; TrySetResult ignores any later second call.
                        var tcs = new TaskCompletionSource<bool>();
                        UpdateArgs args = new()
                        {
                            DialogArgs =
                            {
                                StandardDialogType = GuiExtensions.Dialog.StandardDialogType.RemindSaveDialog,
                                Message = Catalog.GetString("Last changes to the report have not been saved yet." + "\nDo you want to save them now?"),
                                Title = Catalog.GetString("Note about saving")
                            }
                        };


                        notification_manager.AddDialogViewModel(new RemindSavingViewModel(args, control,
                                                                    () => { },
                                                                    () => { },
                                                                   (result) =>
                                                                   {
                                                                       tcs.TrySetResult(result);
                                                                   }),
                                                                    string.Empty);
                        // Wait for the user's response
                        await tcs.Task;

                        // The awaited task has already completed here, so reading Result does not
                        // block.
                        if (tcs.Task.Result)
                        {
                            // Only a true dialog result changes the selection. The sample view
                            // model is dropped so the next substance update builds one for the new
                            // substance.
                            TestSubstance = test_substance;
                            control.SelectNewSubstance(TestSubstance.PrimaryDefaultName, true);
                            DetachCurrentSampleViewModel();
                            SampleViewModel = null;
                        }
                        // Cleared before SearchPhrase is written below, so that assignment
                        // refilters the list to the selected name.
                        is_substance_clear_activ = false;
                    }
                    else
                    {
                        TestSubstance = test_substance;
                        control.SelectNewSubstance(TestSubstance.PrimaryDefaultName, true);
                        DetachCurrentSampleViewModel();
                        SampleViewModel = null;
                    }
                }
                // Normalizes the box to the stored casing of the selected name.
                SearchPhrase = TestSubstance.PrimaryDefaultName;
            }
            else if (TestSubstance == null)
            {
                // Text that matches no entry is discarded: the box is emptied when nothing is
                // selected, or reset to the selected name.
                SearchPhrase = string.Empty;
            }
            else
            {
                SearchPhrase = TestSubstance.PrimaryDefaultName;
            }

            return true;
        }
        catch (Exception e)
        {
            // Any failure, including one from the dialog path, is only logged and reported as
            // false.
            Console.WriteLine(e);
            return false;
        }
    }

    /// <summary>
    /// Bound to the search box; each change refilters through OnSearchPhraseChanged unless the
    /// clear guard is set.
    /// </summary>
    [ObservableProperty]
    private string searchPhrase = string.Empty;

    partial void OnSearchPhraseChanged(string value)
    {
        if (is_substance_clear_activ)
            return;
        UpdateFilterSubstances(value);
    }

    /// <summary>
    /// Rebuilt by ReloadSubstanceSearchEntry; after each rebuild its last item is the DEFAULT_ENTRY
    /// placeholder.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Models.Substance> substances = new();

    /// <summary>
    /// Translated once when the instance is created; used as the placeholder item and excluded from
    /// every non-blank filter result.
    /// </summary>
    internal readonly string DEFAULT_ENTRY = Catalog.GetString("No substances found");
    /// <summary>
    /// Replaced with a new collection on each successful filter, not mutated in place; a search
    /// with no matches leaves it unchanged.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Models.Substance> filteredSubstances = new();

    [ObservableProperty]
    private bool isDataExchangeVisible;

    [ObservableProperty]
    private bool isDataExchangeEnabled;

    [ObservableProperty]
    private bool isSubstanceSelectionDropDownOpen;

    [ObservableProperty]
    private bool isSubstanceSearchAutoCompleteBoxFocused;

    /// <summary>
    /// True only when a short search found no prefix matches and fell back to a substring search.
    /// </summary>
    [ObservableProperty]
    private bool extendedSearch;

    /// <summary>
    /// True when non-blank search text matched nothing; the filtered list then keeps its previous
    /// content.
    /// </summary>
    [ObservableProperty]
    private bool showDummy;

    partial void OnIsSubstanceSelectionDropDownOpenChanged(bool oldValue, bool newValue)
    {
        if (newValue == false)
        {
            // The validation can await a dialog, so it is started without blocking the UI thread,
            // which must stay free to answer the unsaved-report dialog.
            _ = ValidateSelectedText(SearchPhrase);
        }
    }

    /// <summary>
    /// Example: "ab" is three characters or fewer, so prefix matches are tried first and, when none
    /// exist, substring matches with ExtendedSearch set. "abcd" goes straight to substring
    /// matching. Length is measured after trimming, so " ab " counts as two characters.
    /// </summary>
    private void UpdateFilterSubstances(string searchText)
    {
        string normalizedSearch;
        try
        {
            // Both flags start false on each call so a previous search's state does not linger.
            ExtendedSearch = false;
            ShowDummy = false;

            List<Models.Substance> filtered;
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Blank text shows every entry, including the placeholder.
                filtered = Substances.ToList();
            }
            else
            {
                normalizedSearch = searchText.Trim();

                if (normalizedSearch.Length <= 3)
                {
                    filtered = Substances
                        .Where(s => !string.IsNullOrWhiteSpace(s.PrimaryDefaultName) && s.PrimaryDefaultName != DEFAULT_ENTRY && s.PrimaryDefaultName.StartsWith(normalizedSearch, StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    if (filtered.Count == 0)
                    {
                        filtered = Substances
                        .Where(s => !string.IsNullOrWhiteSpace(s.PrimaryDefaultName) && s.PrimaryDefaultName != DEFAULT_ENTRY && s.PrimaryDefaultName.Contains(normalizedSearch, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                        ExtendedSearch = true;
                    }
                }
                else
                {
                    filtered = Substances
                        .Where(s => !string.IsNullOrWhiteSpace(s.PrimaryDefaultName) && s.PrimaryDefaultName != DEFAULT_ENTRY && s.PrimaryDefaultName.Contains(normalizedSearch, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                }
            }

            // Returning here keeps the previous FilteredSubstances, while ShowDummy signals that
            // nothing matched.
            if (filtered.Count == 0 && !string.IsNullOrWhiteSpace(searchText))
            {
                ShowDummy = true;
                return; // no substance in list
            }
            FilteredSubstances = new ObservableCollection<Models.Substance>(filtered);
        }
        catch (Exception e)
        {
            // Errors are only logged; the flags keep whatever values they had reached.
            Console.WriteLine(e);
        }
    }

    /// <summary>
    /// ReloadValues runs before SetValues, so the search entry validation looks names up in the
    /// freshly rebuilt list.
    /// </summary>
    private void UpdateSubstanceSection(UpdateArgs update_arg)
    {
        if (update_arg.Substance.HasFlag(GuiControl.UpdateCategory.Sensitives))
        {
            SetSubstanceSensitives();
        }

        if(update_arg.Substance.HasFlag(GuiControl.UpdateCategory.ReloadValues))
        {
            ReloadSubstanceSearchEntry();
        }

        if (update_arg.Substance.HasFlag(GuiControl.UpdateCategory.SetValues))
        {
            // Runs first so TestSubstance is current before the latin name and synonyms steps
            // write into it.
            SetSubstanceSearchEntry();
            SetSubstanceValidationLinkLabel();
            SetSubstanceLatinOutputLabel();
            SetSubstanceSubstanceInfoButton();
            SetSubstanceNameOutputLabel();
            SetSubstanceSynonymsLabel();
            SetSubstanceClassifierOutputLabel();
            SetSubstanceBAKMarking();
            SetSubstanceClassifierChangeButton();
        }
    }

    /// <summary>
    /// Selection and data exchange follow the base checks; delete and the BAK control also need a
    /// complete selection. BakViewModel must exist, which SetAppControl ensures.
    /// </summary>
    private void SetSubstanceSensitives()
    {
        bool sensitive = !control.GlobalStates.QuitRequested &&
                        HasVisibleSubstances &&
                        !control.GlobalStates.Busy &&
                        !control.MeasurementManager.IsReferencing;

        // Reset first so that a missing profile or exchange protocol leaves the data exchange
        // entry hidden.
        IsDataExchangeVisible = false;
        if (control.ProfileManager.CurrentProfile?.ExchangeData?.ProtocolType != null)
        {
            // Shown for every exchange protocol type except ApoIdent.
            IsDataExchangeVisible = control.ProfileManager.CurrentProfile.ExchangeData.ProtocolType != ProtocolType.ApoIdent;
        }

        IsSubstanceEnabled = sensitive;
        IsDataExchangeEnabled = sensitive;
        sensitive = sensitive && control.SubstanceManager.IsComplete;
        IsSubstanceDeleteEnabled = sensitive;
        BakViewModel.IsBAKEnable = sensitive;
    }

    private void SetSubstanceSearchEntry()
    {
        // This waits synchronously for the validation. It selects the catalog's current
        // substance name in the search box, or clears the box when no name is set.
        ValidateSelectedText(control.SubstanceManager.SubstancesCatalog.SelectedSubstanceName ?? string.Empty).Wait();

        // Sample and result view models exist only for a complete selection; otherwise both are
        // detached and cleared.
        if (control.SubstanceManager.IsComplete)
        {
            SetSampleViewModel();
            SetResultViewModel();
        }
        else
        {
            ResetSampleViewModel();
            ResetResultViewModel();
            ValidateSelectedText(control.SubstanceManager.SubstancesCatalog.SelectedSubstanceName ?? string.Empty).Wait();
        }
    }

    [ObservableProperty]
    private bool isValidationVisible;

    /// <summary>
    /// testVersion stays false for an incomplete selection. A null TestVersion setting counts as
    /// true, so the link is hidden. Example: identification catalog, validation document present,
    /// TestVersion null gives hidden.
    /// </summary>
    private void SetSubstanceValidationLinkLabel()
    {
        bool testVersion = false;
        if (control.SubstanceManager.IsComplete)
        {
            if (control.SubstanceManager.SubstancesCatalog.AnalysisType == AnalysisModule.AnalysisType.Identification)
            {
                testVersion = control.IdentModuleSettings.TestVersion ?? true;
            }
            else
            {
                testVersion = control.QuantifierModuleSettings.TestVersion ?? true;
            }
        }
        // Short-circuiting keeps ModelClass from being read when the selection is incomplete.
        IsValidationVisible = control.SubstanceManager.IsComplete && (control.SubstanceManager.SubstancesCatalog.ModelClass.HasValidationDocument)
                         && !testVersion;
    }

    [ObservableProperty]
    private string substanceName;
    /// <summary>
    /// The name is stored on TestSubstance rather than in a property of this view model; an empty
    /// latin name becomes IdentSubstance.NOT_AVAILABLE.
    /// </summary>
    private void SetSubstanceLatinOutputLabel()
    {
        if (control.SubstanceManager.IsComplete)
        {
            string latinName = control.SubstanceManager.SubstancesCatalog.SelectedLatinName;
            if (string.IsNullOrEmpty(latinName))
            {
                latinName = IdentSubstance.NOT_AVAILABLE;
            }
            // TestSubstance can still be null when the earlier search entry step returned early,
            // and then no name is stored.
            if (TestSubstance != null)
                TestSubstance.PrimaryLatinName = latinName;
        }
    }

    [RelayCommand]
    private void ShowExtendedSubstanceInfo()
    {
        try
        {
            control.ShowSubstanceClassificationInfo();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void ShowSubstanceValidation()
    {
        try
        {
            control.ShowSubstanceValidation();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    private void SetSubstanceNameOutputLabel()
    {
        // Uses the catalog classification name for a complete selection and empty text otherwise.
        SubstanceName = control.SubstanceManager.IsComplete ? control.SubstanceManager.SubstancesCatalog.Classification.Name:string.Empty;
    }

    private void SetSubstanceSubstanceInfoButton()
    {
        // Available only with a complete selection whose catalog reports IsYellowSubstance.
        IsExtendedSubstanceInfoAvailable = control.SubstanceManager.IsComplete && control.SubstanceManager.SubstancesCatalog.IsYellowSubstance;
    }

    /// <summary>
    /// Example: synonyms A and B give "A; B" on TestSubstance; an empty list gives
    /// IdentSubstance.NOT_AVAILABLE. Nothing is written when the selection is incomplete or
    /// TestSubstance is null.
    /// </summary>
    private void SetSubstanceSynonymsLabel()
    {

        if (control.SubstanceManager.IsComplete)
        {
            string synonyms = string.Join("; ", control.SubstanceManager.SubstancesCatalog.Synonnyms.ToArray());
            string tooltip_details = string.Join("\n   - ", control.SubstanceManager.SubstancesCatalog.Synonnyms.ToArray());
            string tooltip = string.Format(Catalog.GetString("Synonyms for {0}"), control.SubstanceManager.SubstancesCatalog.SelectedSubstanceName);

            if (string.IsNullOrEmpty(synonyms))
            {
                synonyms = IdentSubstance.NOT_AVAILABLE;
            }
            if (TestSubstance != null)
                TestSubstance.Synonyms = synonyms;
        }
    }

    private void SetSubstanceClassifierOutputLabel()
    {
        // Each step is null-conditional, so a missing catalog or model class shows empty text.
        ClassificatorName = control.SubstanceManager.SubstancesCatalog?.ModelClass?.Name ?? string.Empty;
    }

    /// <summary>
    /// Visible only with a usable and active BAK marking in the profile, more than the quantifier
    /// module, and a complete non-quantification selection. When hidden, CurrenBAKState keeps its
    /// previous value.
    /// </summary>
    private void SetSubstanceBAKMarking()
    {
        bool is_visible = control.ProfileManager.CurrentProfile != null &&
                          control.ProfileManager.CurrentProfile.IsBakMarkingUsable &&
                          control.ProfileManager.CurrentProfile.BakMarking.IsActive &&
                          !control.GlobalStates.IsOnlyQuantifierModuleAvailable &&
                          control.SubstanceManager.IsComplete &&
                          !(control.SubstanceManager.SubstancesCatalog.AnalysisType == AnalysisModule.AnalysisType.Quantification);

        BakViewModel.IsBAKVisible = is_visible;
        if (is_visible)
        {
            if (control.SubstanceManager.IsComplete && control.ProfileManager.CurrentProfile != null)
            {
                BakViewModel.CurrenBAKState = control.ProfileManager.CurrentProfile.BakMarking.CurrentValue;
            }
            else
            {
                BakViewModel.CurrenBAKState = BAKMarkingState.NONE;
            }
        }
    }

    /// <summary>
    /// Despite its name, this starts a model class change. It does nothing while the drop-down is
    /// open, and with an unsaved report it waits for the reminder dialog's confirming callback.
    /// </summary>
    [RelayCommand]
    private void ShowSubstanceClassificationInfo()
    {
        try
        {
            if (IsSubstanceSelectionDropDownOpen)
            {
                Console.WriteLine("Do not Show Substance Classification Info");
                return;
            }
            if (!control.ProtocolManager.CanStartNewTask())
            {
                UpdateArgs args = new()
                {
                    DialogArgs =
                    {
                        StandardDialogType = GuiExtensions.Dialog.StandardDialogType.RemindSaveDialog,
                        Message = Catalog.GetString("Last changes to the report have not been saved yet." + "\nDo you want to save them now?"),
                        Title = Catalog.GetString("Note about saving")
                    }
                };

                notification_manager.AddDialogViewModel(new RemindSavingViewModel(args, control,
                                                            () =>                          // ok
                                                            {
                                                                control.StartChangeModelClass();
                                                            },
                                                            null),     // not ok
                                                            string.Empty);
            }
            else
            {
                control.StartChangeModelClass();
            }
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// The change button is offered only for a complete selection whose preselection is not unique.
    /// </summary>
    private void SetSubstanceClassifierChangeButton()
    {
        IsSubstanceClassifierChangeAvailable = false;

        if (control.SubstanceManager.IsComplete)
        {
            IsSubstanceClassifierChangeAvailable = !control.SubstanceManager.SubstancesCatalog.IsPreselectionUnique;
        }
    }

    [RelayCommand]
    private void EditAdditionalTest()
    {
        try
        {
            control.EditAdditionalTest();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// The guard keeps the SearchPhrase reset from refiltering and makes concurrent validations
    /// return false; control's selection is cleared before the local state.
    /// </summary>
    public void ClearSubstanceSearch()
    {
        is_substance_clear_activ = true;

        control.ClearSubstanceSelection();
        TestSubstance = null;
        SearchPhrase = string.Empty;
        DetachCurrentSampleViewModel();
        SampleViewModel = null;

        is_substance_clear_activ = false;

    }

    /// <summary>
    /// Substances is bound to the UI, so it is rebuilt on the UI thread; Dispatcher.UIThread.Invoke
    /// runs synchronously, so the list is complete when this method returns. FilteredSubstances is
    /// not rebuilt here.
    /// </summary>
    private void ReloadSubstanceSearchEntry()
    {
        try
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                // Direkte Ausführung, falls bereits im UI-Thread
                Substances.Clear();
                foreach (SubstanceListAutoCompletionEntry substance in control.SubstanceManager.SubstancesCatalog.AutoCompletionEntries)
                {
                    // Entries of type DifferentRestrictedSimilarity are kept only when the
                    // profile's IsGermanProtocolRegion is set; all other entries are always added,
                    // each with an empty synonyms list.
                    if (control.ProfileManager.IsGermanProtocolRegion || (substance.ClassificationType != ClassificationType.DifferentRestrictedSimilarity))
                    {
                        Substances.Add(new Models.Substance()
                        {
                            PrimaryDefaultName = substance.SubstanceName,
                            Classification = new() { ClassificationType = substance.ClassificationType },
                            AnalysisType = substance.AnalysisType,
                            SynonymsList = new List<string>()
                        });
                    }
                }
                // The placeholder is appended last so it sits at the end of the full list.
                Substances.Add(new Models.Substance()
                {
                    PrimaryDefaultName = DEFAULT_ENTRY,
                    ModelClass = null
                });
            }
            else
            {
                // Invoke ausführen, falls nicht im UI-Thread
                Dispatcher.UIThread.Invoke(() =>
                {
                    Substances.Clear();
                    foreach (SubstanceListAutoCompletionEntry substance in control.SubstanceManager.SubstancesCatalog.AutoCompletionEntries)
                    {
                        if (control.ProfileManager.IsGermanProtocolRegion || (substance.ClassificationType != ClassificationType.DifferentRestrictedSimilarity))
                        {
                            Substances.Add(new Models.Substance()
                            {
                                PrimaryDefaultName = substance.SubstanceName,
                                Classification = new() { ClassificationType = substance.ClassificationType },
                                AnalysisType = substance.AnalysisType,
                                SynonymsList = new List<string>()
                            });
                        }
                    }
                    Substances.Add(new Models.Substance()
                    {
                        PrimaryDefaultName = DEFAULT_ENTRY,
                        ModelClass = null
                    });
                });
            }
        }
        catch (Exception e)
        {
            // A failure midway leaves Substances partly rebuilt and is only logged.
            Console.WriteLine(e);
        }
    }
    #endregion Section Sample

    #region Events

    [RelayCommand]
    private void DataExchangeSelected()
    {
        try
        {
            control.ImportExchangeData();
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    /// <summary>
    /// Guard flag: while set, OnSearchPhraseChanged skips filtering and ValidateSelectedText
    /// returns false at once. Each user sets it, changes SearchPhrase, then clears it.
    /// </summary>
    bool is_substance_clear_activ;
    /// <summary>
    /// Same clearing steps as ClearSubstanceSearch; with an unsaved report they run only from the
    /// reminder dialog's confirming callback.
    /// </summary>
    [RelayCommand]
    private void ClearSubstanceInput()
    {
        try
        {
            if (!control.ProtocolManager.CanStartNewTask())
            {
                UpdateArgs args = new()
                {
                    DialogArgs =
                    {
                        StandardDialogType = GuiExtensions.Dialog.StandardDialogType.RemindSaveDialog,
                        Message = Catalog.GetString("Last changes to the report have not been saved yet." + "\nDo you want to save them now?"),
                        Title = Catalog.GetString("Note about saving")
                    }
                };

                notification_manager.AddDialogViewModel(new RemindSavingViewModel(args, control,
                                                            () =>                          // ok
                                                            {
                                                                is_substance_clear_activ = true;

                                                                control.ClearSubstanceSelection();
                                                                TestSubstance = null;
                                                                SearchPhrase = string.Empty;
                                                                DetachCurrentSampleViewModel();
                                                                SampleViewModel = null;

                                                                is_substance_clear_activ = false;
                                                            },
                                                            null),     // not ok
                                                            string.Empty);
            }
            else    // jump back to substance selection
            {
                is_substance_clear_activ = true;

                control.ClearSubstanceSelection();
                TestSubstance = null;
                SearchPhrase = string.Empty;
                DetachCurrentSampleViewModel();
                SampleViewModel = null;

                is_substance_clear_activ = false;
            }
        }
        catch (Exception exception)
        {
            ShowErrorMessage(exception);
        }
    }

    [RelayCommand]
    private void HandleEnter()
    {
    }

    /// <summary>
    /// Validates whatever text is in the box when focus leaves it; the boolean result is not used.
    /// </summary>
    [RelayCommand]
    private async Task HandleLostFocus()
    {
        await ValidateSelectedText(SearchPhrase);
    }
    #endregion
}
