/*
 * Routes incoming update arguments to one visible dialog slot, a first-in-first-out queue behind
 * it, named sub managers, and two kinds of splash screen. AddMessage first turns the standard or
 * app dialog type into a view model and passes it to AddDialogViewModel. It then applies the
 * splash state or cursor state from the same arguments as a separate step. Only one view model
 * sits in CurrentDialogViewModel at a time: a real dialog displaces a splash, while a splash is
 * shown only when the slot is empty. Each shown view model gets an IsDialogOpen subscription whose
 * callback advances the queue or clears the slot, and the previous subscription is disposed
 * whenever the slot changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.Unix;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon;
using Obrinex.GuiExtensions;
using Obrinex.GuiExtensions.Dialog;
using System.Collections.ObjectModel;
using Obrinex.AnalysisModule.Identification;

namespace Obrinex.ApoIdent.Services
{
    public partial class NotificationManager : ObservableRecipient
    {
        /// <summary>
        /// Passed to every view model this class creates and used by the dialog callbacks.
        /// </summary>
        private AppControl app_control;

        /// <summary>
        /// Within this class only the update-check question adds an entry here; nothing here
        /// removes entries.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MessageInfo> messages;

        /// <summary>
        /// Holds the arguments of the most recent warning, error, info or error-with-help dialog so
        /// ShowLastError can rebuild it. Fatal errors and the other dialog kinds never set it.
        /// </summary>
        [ObservableProperty]
        private UpdateArgs lastErrorArgs;

        /// <summary>
        /// Dialogs for the main slot that arrive while a non-splash dialog is open; they are shown
        /// in arrival order as each one closes.
        /// </summary>
        private Queue<DialogViewModel> dialog_queue;
        /// <summary>
        /// The progress splash started by SplashScreenState.Start. It stays set while a dialog
        /// displaces it, so it can be shown again once the queue drains.
        /// </summary>
        private SplashScreenViewModel splash_screen_view_model;
        /// <summary>
        /// The busy-cursor splash. It is created only when neither splash exists and is closed by a
        /// default cursor.
        /// </summary>
        private SplashScreenCommonViewModel splash_screen_common_view_model;
        /// <summary>
        /// Keyed by the sender name in DialogArgs.Sender; the default string comparer makes the
        /// names case-sensitive.
        /// </summary>
        private Dictionary<string, NotificationLightManager> sub_managers;

        /// <summary>
        /// Watches IsDialogOpen of the current non-splash dialog; it is replaced each time
        /// SetNextViewModel runs.
        /// </summary>
        private IDisposable current_view_model_subscription;
        /// <summary>
        /// These two watch the splash that currently holds the slot. SetNextViewModel disposes both
        /// so a splash closing later cannot clear the slot under a real dialog.
        /// </summary>
        private IDisposable current_splash_screen_view_model_subscription;
        private IDisposable current_splash_screen_common_view_model_subscription;

        /// <summary>
        /// The single view model the view shows; null means nothing is displayed.
        /// </summary>
        [ObservableProperty]
        private DialogViewModel currentDialogViewModel;

        public NotificationManager(AppControl app_control)
        {
            this.app_control = app_control;
            messages = new();
            dialog_queue = new();
            sub_managers = new Dictionary<string, NotificationLightManager>();
        }

        public void RegisterSubManager(NotificationLightManager sub_manager, string name)
        {
            // Rejects a null manager, a blank name or a name already taken, so one name maps to
            // exactly one sub manager.
            ArgumentNullException.ThrowIfNull(sub_manager);
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name cannot be null or empty.", nameof(name));
            if (sub_managers.ContainsKey(name))
                throw new InvalidOperationException($"A sub manager with the name '{name}' is already registered.");

            sub_managers.Add(name, sub_manager);
        }

        public void UnRegisterSubManager(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Name cannot be null or empty.", nameof(name));

            // Removing an unknown name is a no-op; dialogs sent later to that name are dropped by
            // SendToSubNotificationManager.
            sub_managers.Remove(name);
        }

        public void AddMessage(UpdateArgs args)
        {
            // The clear runs before the switch, so arguments that both clear and report an error
            // end with the new error stored.
            if (args.ClearLastError)
                LastErrorArgs = null;

            // Handle standard dialogs
            if (args.DialogArgs.StandardDialogType is not StandardDialogType.NoDialog)
            {
                // The exception is written to the console only; the dialog is still shown through
                // the cases below.
                if(args.DialogArgs.Exception != null)
                {
                    // for developer
                    Console.WriteLine(args.DialogArgs.Message);
                    Console.WriteLine(args.DialogArgs.Exception);
                }
                switch (args.DialogArgs.StandardDialogType)
                {
                    case StandardDialogType.NoDialog:
                        break;
                    case StandardDialogType.WarningDialog:
                    case StandardDialogType.ErrorDialog:
                    case StandardDialogType.InfoDialog:
                        // These types honour the sender, so they can land in a sub manager instead
                        // of the main slot.
                        LastErrorArgs = args;
                        AddDialogViewModel(new MessageViewModel(app_control, args), args.DialogArgs.Sender);
                        break;
                    case StandardDialogType.ErrorDialogWithHelp:
                        LastErrorArgs = args;
                        AddDialogViewModel(new ErrorWithHelpViewModel(app_control, args), args.DialogArgs.Sender);
                        break;
                    case StandardDialogType.FatalErrorDialog:
                        // Fatal errors always go to the main slot, whatever the sender is.
                        AddDialogViewModel(new MessageViewModel(app_control, args), "");
                        break;
                    case StandardDialogType.RemindSaveDialog:
                        AddDialogViewModel(new RemindSavingViewModel(args, app_control), "");
                        break;
                    case StandardDialogType.QuestionCheckForUpdate:
                        // No callback is passed for the don't-show-again choice. Confirming
                        // installs upgrades, quits the application and then closes the device
                        // list, in that order.
                        QuestionViewModel model2 = new QuestionViewModel(
                            args.DialogArgs.Title,
                            args.DialogArgs.Message,
                            args.DialogArgs.DontShowAgainMesssage,
                            app_control,
                            null,
                            () =>
                            {
                                app_control.InstallSoftwareUpgrades();
                                app_control.QuitApplication();
                                Obrinex.SGS.DeviceList.Close();
                            });
                        AddDialogViewModel(model2, "");
                        // Besides the dialog, records a message entry tagged with the app dialog
                        // type.
                        Messages.Add(new MessageInfo() { Message = "CheckforUpdate", Type = args.DialogArgs.ApoDialogType });
                        break;
                    case StandardDialogType.DontShowAgainQuestionDialog:
                        // The first callback stores the don't-show-again choice in the current
                        // profile; the second opens the misidentification document for the
                        // animation type carried by these arguments.
                        QuestionViewModel model = new QuestionViewModel(
                            args.DialogArgs.Title,
                            args.DialogArgs.Message,
                            args.DialogArgs.DontShowAgainMesssage,
                            app_control,
                            (bool dontShowAgain) =>
                            {
                                app_control.ProfileManager.CurrentProfile.DontShowHintMessageAgain = dontShowAgain;
                            },
                            () =>
                            {
                                app_control.ShowMisIdentificationDocument(args.AnimationType);
                            });
                        AddDialogViewModel(model, "");
                        break;
                    case StandardDialogType.QuestionReplaceFileOrCancel:
                        // Only this sub-case reads ApoDialogType, which picks the recommendation
                        // dialog; every other value falls back to a plain message dialog.
                        if (args.DialogArgs.ApoDialogType == ApoDialogType.AdditionalDocumentation)
                        {
                            AddDialogViewModel(new AdditionalTestRecommendationViewModel(app_control, args.DialogArgs.Title, args.DialogArgs.Message, () =>
                            {
                                app_control.EndShowAdditionalTestRecommendation();
                            }), "");
                        }
                        else
                        {
                            AddDialogViewModel(new MessageViewModel(app_control, args), "");
                        }
                        break;
                    case StandardDialogType.DontShowAgainInfoDialog:
                        var reset_args = UpdateArgs.GetResetArg();
                        // When the caller already reports the box as suppressed, nothing is
                        // queued. The user's new choice is stored in the current profile.
                        if (!args.DialogArgs.DontShowAgain)
                        {
                            var view_model = new DontShowAgainInfoViewModel(
                                args.DialogArgs.Title,
                                args.DialogArgs.Message,
                                args.DialogArgs.DontShowAgainMesssage,
                                app_control,
                                (bool dontShowAgain) =>
                                {
                                    app_control.ProfileManager.CurrentProfile.DontShowNotMeasurableDialogAgain = dontShowAgain;
                                });

                            AddDialogViewModel(view_model,"" );
                        }
                        break;
                    default:
                        // Reached only by enum values not listed above.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (args.DialogArgs.ApoDialogType is not ApoDialogType.None)
            {
                // Used only when no standard dialog was requested. Types without a mapping give
                // null and show nothing, and every mapped dialog goes to the main slot.
                DialogViewModel dialog_vm = args.DialogArgs.ApoDialogType switch
                {
                    ApoDialogType.Query => new ArchiveViewModel(app_control),
                    ApoDialogType.Preferences => new PreferencesViewModel(app_control, this),
                    ApoDialogType.SubstanceExtension => new AdditionalSubstancesViewModel(app_control),
                    ApoDialogType.AdditionalTest => new AdditionalDocumentationViewModel(app_control, true, null),
                    ApoDialogType.AdditionalDocumentation => new AdditionalTestViewModel(app_control),
                    ApoDialogType.AdditionalDocumentationMeasuring => new AdditionalDocumentationViewModel(app_control, false, args.StarteCannabisMeasuring),
                    ApoDialogType.AboutDialog => new AboutDialogViewModel(app_control),
                    ApoDialogType.SelectModelClass => new ModelClassSelectionViewModel(app_control),
                    ApoDialogType.PcaResultList => new PcaResultListViewModel(app_control),
                    ApoDialogType.RnnResultList => new RnnResultListViewModel(app_control),
                    ApoDialogType.ResultPlot => new ResultPlotViewModel(app_control),
                    ApoDialogType.SubstanceClassificationInfo => new SubstanceClassificationInfoViewModel(app_control),
                    ApoDialogType.Backup => new DataBackupViewModel(app_control),
                    //used for the case of a new exchange request
                    ApoDialogType.DataExchangeSelection => new DataExchangeSelectionViewModel(app_control, app_control.CloseDataExchangeSelectionView),
                    //used to ask a third party to select the current substance
                    ApoDialogType.DataExchangeSelectSubstance => new DataExchangeSubstanceSelectionViewModel(app_control, app_control.CloseDataExchangeSubstanceSelectionView),
                    _ => null
                };

                if (dialog_vm is not null)
                {
                    AddDialogViewModel(dialog_vm, "");
                }
            }

            // Handle splash screen
            if (args.SplashScreenState == SplashScreenState.None)
            {
                // With no splash state, the cursor decides. A busy cursor opens the common splash
                // only if no splash of either kind exists, so repeated busy updates create just
                // one.
                if (args.CursorState == CursorState.Busy)
                {
                    if (splash_screen_view_model is null && splash_screen_common_view_model is null)
                    {
                        splash_screen_common_view_model = new SplashScreenCommonViewModel(app_control) { IsDialogOpen = true };
                        AddSplashScreenViewModel();
                    }
                }
                else if (args.CursorState == CursorState.Default)
                {
                    // Default cursor only closes the busy splash. Its field, subscription and
                    // current slot are then cleared.
                    if (splash_screen_common_view_model is not null)
                    {
                        splash_screen_common_view_model.IsDialogOpen = false;
                        splash_screen_common_view_model = null;
                        current_splash_screen_common_view_model_subscription?.Dispose();
                        current_splash_screen_common_view_model_subscription = null;
                        if (CurrentDialogViewModel is SplashScreenCommonViewModel)
                            CurrentDialogViewModel = null;
                    }
                }
            }
            else 
            {
                // An explicit splash state always targets the progress splash and never touches
                // the common splash.
                switch (args.SplashScreenState)
                {
                    case SplashScreenState.Start:
                        // A new Start replaces the field without closing the previous progress
                        // splash. It is shown only if the slot is empty.
                        splash_screen_view_model = new SplashScreenViewModel(app_control) { IsDialogOpen = true };
                        splash_screen_view_model.SetMessage(args.SplashScreenState, double.NaN, double.NaN);
                        AddSplashScreenViewModel();
                        break;
                    case SplashScreenState.Abort:
                    case SplashScreenState.Finished:
                        // Closing marks the splash as not open and forgets it. The slot is cleared
                        // only if a progress splash is still what it shows, so a dialog that
                        // displaced the splash stays open.
                        if (splash_screen_view_model != null)
                        {
                            splash_screen_view_model.IsDialogOpen = false;
                            splash_screen_view_model = null;
                            if (CurrentDialogViewModel != null && (CurrentDialogViewModel as SplashScreenViewModel) != null)
                                CurrentDialogViewModel = null;
                        }
                        break;
                    case SplashScreenState.None:
                        break;
                    case SplashScreenState.StartWarmup:
                    default:
                        // Warmup and any other state only update an existing progress splash.
                        // Missing temperatures become 0 through GetValueOrDefault when
                        // StatusBarInfo exists, and NaN for both when it is absent.
                        if (args.SplashScreenState != SplashScreenState.None && splash_screen_view_model != null)
                        {
                            if (args.StatusBarInfo != null)
                                splash_screen_view_model.SetMessage(args.SplashScreenState, args.StatusBarInfo.WarmupCurrentTemperature.GetValueOrDefault(), args.StatusBarInfo.WarmupMinTemperature.GetValueOrDefault());
                            else
                                splash_screen_view_model.SetMessage(args.SplashScreenState, double.NaN, double.NaN);
                        }
                        break;
                }
            }
        }

        public void AddDialogViewModel(DialogViewModel dialog_view_model, string sub_sender = "")
        {
            // An empty sender targets the main slot; any other sender goes to the sub manager
            // registered under that name.
            if (string.IsNullOrEmpty(sub_sender))
            {
                // Splashes give way at once. For example, with a progress splash showing, an error
                // dialog replaces it; a second error arriving while the first is open is queued
                // instead.
                if (CurrentDialogViewModel is null or SplashScreenViewModel or SplashScreenCommonViewModel)
                {
                    SetNextViewModel(dialog_view_model);
                }
                else
                {
                    dialog_queue.Enqueue(dialog_view_model);
                }
            }
            else
            {
                SendToSubNotificationManager(dialog_view_model,sub_sender);
            }
        }

        public void ShowLastError()
        {
            // Does nothing until an error has been stored or after ClearLastError.
            if (LastErrorArgs is null)
                return;

            // Builds a fresh view model from the stored arguments and always shows it in the main
            // slot, even if the original went to a sub manager.
            if (LastErrorArgs.DialogArgs.StandardDialogType is StandardDialogType.ErrorDialogWithHelp)
            {
                AddDialogViewModel(new ErrorWithHelpViewModel(app_control, LastErrorArgs), "");
            }
            else
            {
                AddDialogViewModel(new MessageViewModel(app_control, LastErrorArgs), "");
            }
        }

        public void ClearLastError()
        {
            LastErrorArgs = null;
        }

        private void SendToSubNotificationManager(DialogViewModel dialog_view_model, string sub_sender_name)
        {
            if (dialog_view_model is null || string.IsNullOrWhiteSpace(sub_sender_name))
                return;

            // A sender with no registered sub manager drops the dialog without an error.
            if (sub_managers.TryGetValue(sub_sender_name, out var sub_manager))
            {
                sub_manager.AddDialogViewModel(dialog_view_model);
            }
        }

        private void AddSplashScreenViewModel()
        {
            // Returns early whenever anything occupies the slot, a splash included; the splash
            // field stays set but unsubscribed.
            if (CurrentDialogViewModel is not null)
                return;

            // The progress splash takes precedence when both splash fields are set.
            if (splash_screen_view_model is not null)
            {
                // unsubscribe from the last view model
                current_splash_screen_view_model_subscription?.Dispose();
                current_splash_screen_view_model_subscription = null;

                // subscribe to the current view model
                current_splash_screen_view_model_subscription = splash_screen_view_model.Subscribe(nameof(splash_screen_view_model.IsDialogOpen), () =>
                {
                    // When the splash reports closed, both the field and the slot are cleared, so
                    // the next busy cursor or Start can show a new splash.
                    if (!splash_screen_view_model.IsDialogOpen)
                    {
                        splash_screen_view_model = null;
                        CurrentDialogViewModel = null;
                    }
                });

                CurrentDialogViewModel = splash_screen_view_model;
            }
            else if (splash_screen_common_view_model is not null)
            {
                // unsubscribe from the last view model
                current_splash_screen_common_view_model_subscription?.Dispose();
                current_splash_screen_common_view_model_subscription = null;

                // subscribe to the current view model
                current_splash_screen_common_view_model_subscription = splash_screen_common_view_model.Subscribe(nameof(splash_screen_common_view_model.IsDialogOpen), () =>
                {
                    // Same handling for the busy splash: its closing frees both the field and the
                    // slot.
                    if (!splash_screen_common_view_model.IsDialogOpen)
                    {
                        splash_screen_common_view_model = null;
                        CurrentDialogViewModel = null;
                    }
                });

                CurrentDialogViewModel = splash_screen_common_view_model;
            }
        }

        private void SetNextViewModel(DialogViewModel dialog_view_model)
        {
            // unsubscribe last dialog subscriptions
            current_splash_screen_view_model_subscription?.Dispose();
            current_splash_screen_view_model_subscription = null;
            current_splash_screen_common_view_model_subscription?.Dispose();
            current_splash_screen_common_view_model_subscription = null;

            // register new current view model
            CurrentDialogViewModel = dialog_view_model;
            // The dialog is opened before the new subscription exists, so this assignment cannot
            // trigger its own close handler.
            CurrentDialogViewModel.IsDialogOpen = true;

            // unsubscribe from the last view model
            current_view_model_subscription?.Dispose();
            current_view_model_subscription = null;


            // subscribe to the current view model
            if (CurrentDialogViewModel is not null)
                {
                    current_view_model_subscription = CurrentDialogViewModel.Subscribe(nameof(CurrentDialogViewModel.IsDialogOpen), () =>
                    {
                        // The callback reads the property at the time it fires; since the
                        // subscription is replaced on every slot change, that is the dialog it was
                        // created for.
                        if (!CurrentDialogViewModel.IsDialogOpen)
                        {
                            // when current view model is closed,
                            // we look for the next view model in queue
                            if (dialog_queue.Count > 0)
                                SetNextViewModel(dialog_queue.Dequeue());
                            else
                            {
                                // With the queue empty, the slot is freed and a progress splash
                                // still pending is shown again; a busy splash is not restored
                                // here.
                                CurrentDialogViewModel = null;
                                if (splash_screen_view_model is not null)
                                {
                                    AddSplashScreenViewModel();
                                }
                            }
                        };
                    });
                }
        }

        /// <summary>
        /// Exposes the progress splash field directly, so it is null whenever no progress splash is
        /// active.
        /// </summary>
        public SplashScreenViewModel SplashScreenView => splash_screen_view_model;
    }
}
