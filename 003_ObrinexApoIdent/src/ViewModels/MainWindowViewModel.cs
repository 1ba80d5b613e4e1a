/*
 * Drives the main window: it sets up the core application control, relays its update messages to
 * the window's state, and turns menu and toolbar actions into dialogs or core calls. The
 * constructor resolves MainSessionViewModel, creates InfoViewModel, and calls Init. Init loads the
 * configuration into control and creates the NotificationManager and PharmacyViewModel. The
 * constructor then registers messenger handlers, checks for upgrades, opens preferences or
 * connects, and builds the menus. Each UpdateArgs message runs Update first, then goes to the main
 * session and pharmacy view models. Update refreshes busy state, status bar, visibility flags and,
 * when a menu category is set, all menus. Most commands first check for an unsaved report and, if
 * one exists, continue through a save reminder's callback.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.Misc;
using static Obrinex.ApoIdentCore.SectionManager.Substance.SubstancePdfs;
using Obrinex.Common;
using Obrinex.Common.I18n;
using Obrinex.GuiExtensions.Dialog;
using Obrinex.Unix;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.ViewModels;

public partial class MainWindowViewModel : ObservableRecipient, IDialogProvider
{
    #region fields

    /// <summary>
    /// Stays null until Init creates it. ShowErrorMessage checks this field to decide whether it
    /// can show a dialog or must throw instead.
    /// </summary>
    [ObservableProperty]
    private NotificationManager notificationManager;

    [ObservableProperty]
    private MainSessionViewModel currentState;

    /// <summary>
    /// Created at the end of Init. Every update message reaches it after this class's own Update
    /// and after MainSessionViewModel.
    /// </summary>
    [ObservableProperty]
    private PharmacyViewModel pharmacyViewModel;

    /// <summary>
    /// Gets the notification manager during Init. Update passes it each message whose AnimationType
    /// is not None.
    /// </summary>
    [ObservableProperty]
    private InfoViewModel infoViewModel;

    /// <summary>
    /// Removes a pending action after the messenger handler has opened the dialog that action asked
    /// for.
    /// </summary>
    private readonly ActionManagement action_management;

    /// <summary>
    /// Both IsDialogOpen and IsExtendedContentVisible are derived from this flag, so the generated
    /// setter raises change notifications for them as well.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDialogOpen), nameof(IsExtendedContentVisible))]
    private bool isDialogActive = false;

    /// <summary>
    /// OnDialogChanged moves the PropertyChanged subscription to each new dialog. This keeps the
    /// two derived flags current when the dialog's own IsDialogOpen changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDialogOpen), nameof(IsExtendedContentVisible))]
    public DialogViewModel dialog;

    [ObservableProperty]
    private string name = " ";

    /// <summary>
    /// Starts as true. Update sets it to true while the core is busy or the splash screen is open,
    /// and to false otherwise.
    /// </summary>
    [ObservableProperty]
    private bool isBusy = true;

    [ObservableProperty]
    private ProtocolSettings settings = new ProtocolSettings();

    [ObservableProperty]
    private bool isMeasuringEnabled;

    [ObservableProperty]
    private MainSessionViewModel mainSessionViewModel;

    public string State { get; } = "Connected";

    [ObservableProperty]
    private bool isVisible = true;

    /// <summary>
    /// Assigned only in Init, from the loaded configuration. Every later constructor step and every
    /// command reads it.
    /// </summary>
    private AppControl control;
    /// <summary>
    /// This and the other Can*Execute flags start as true. SetMenuEnable overwrites them after each
    /// update that has a menu category set.
    /// </summary>
    [ObservableProperty]
    private bool canConnectExecute = true;

    [ObservableProperty]
    private bool canArchiveExecute = true;

    [ObservableProperty]
    private bool canQueryExecute = true;

    [ObservableProperty]
    private bool canResetExecute = true;

    [ObservableProperty]
    private bool canSubstanceExecute = true;

    [ObservableProperty]
    private bool canValidationExecute = true;

    [ObservableProperty]
    private bool canHelpExecute = true;

    [ObservableProperty]
    private bool canInfoExecute = true;

    [ObservableProperty]
    private bool canSettingsExecute = true;

    [ObservableProperty]
    private bool canCannabisExecute = true;

    /// <summary>
    /// Follows the same rule as CanSubstanceExecute: the menu must be enabled and the current
    /// profile must have substances.
    /// </summary>
    [ObservableProperty]
    private bool isEnabledWithSubstances = true;

    /// <summary>
    /// Recomputed on every update from the profile manager's German protocol region check.
    /// </summary>
    [ObservableProperty]
    private bool isDachRegion = true;

    /// <summary>
    /// Set to false whenever the profile manager reports Switzerland as a supported report country.
    /// </summary>
    [ObservableProperty]
    private bool allSampleFieldsVisible = true;

    /// <summary>
    /// Update recomputes this flag and the two below it from the current region, the available
    /// modules and the profile state.
    /// </summary>
    [ObservableProperty]
    private bool isSubstanceButtonVisible;

    [ObservableProperty]
    private bool isHelpButtonVisible;

    [ObservableProperty]
    private bool isArchiveButtonVisible;

    [ObservableProperty]
    private ObservableCollection<UpdateArgs> messageSink = new();

    /// <summary>
    /// Status bar texts and progress values. UpdateStateSection writes them only when an update
    /// carries a value for that field.
    /// </summary>
    [ObservableProperty]
    private string deviceStateText = string.Empty;

    [ObservableProperty]
    private string deviceInfoText = string.Empty;

    /// <summary>
    /// Holds a text such as "| 21.4°C", or is empty when no device temperature is known.
    /// </summary>
    [ObservableProperty]
    private string deviceTemperatureText = string.Empty;

    [ObservableProperty]
    private double progress;

    [ObservableProperty]
    private bool progressBarVisible;

    [ObservableProperty]
    private bool userCanResize = true;

    /// <summary>
    /// Time stamp of the newest status bar update applied so far. Starting at MinValue lets the
    /// first update through.
    /// </summary>
    private DateTime last_update = DateTime.MinValue;
    #endregion fields
    #region properties

    /// <summary>
    /// Help menu flags, set by InitHelpMenu.
    /// </summary>
    [ObservableProperty]
    private bool isOnlineHelpAvailable;

    [ObservableProperty]
    private bool isAdditionalTestAvailable;

    [ObservableProperty]
    private bool isSubscribedSubstancesAvailable;

    [ObservableProperty]
    private bool isSubscribedSubstancesWithSampleInsertAvailable;

    [ObservableProperty]
    private bool isAdmissionFormForSubstancesAvailable;

    [ObservableProperty]
    private bool isCheckForUpgradesAvailable;

    [ObservableProperty]
    private bool isUpdateChangesAvailable;

    /// <summary>
    /// Filled by InitValidationMenu with one entry per validated classifier, or with a single
    /// placeholder entry.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<MenuItemViewModel> validationMenuItems = new ();

    [ObservableProperty]
    private bool isCannabisMainAvailable;

    [ObservableProperty]
    private bool isCannabisUserManualAvailable;

    [ObservableProperty]
    private bool isCannabisExportServiceDataAvailable;

    /// <summary>
    /// Filled by InitCannabisMenu. The order of its entries depends on which modules are available.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<MenuItemViewModel> cannabisMenuItems = new ();

    /// <summary>
    /// Filled with one entry per profile. Only Update builds it, when a message has a menu
    /// category, so it stays empty until such a message arrives.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<MenuItemViewModel> archiveMenuItems = new ();

    #endregion properties

    #region Ctor

    /// <summary>
    /// Init must run before anything that uses control or NotificationManager. If Init fails,
    /// the start ends with its error message.
    /// </summary>
    public MainWindowViewModel(ActionManagement action_management)
    {
        // Resolved before Init, because Init passes control and the notification manager to this
        // view model.
        MainSessionViewModel = App.ServiceProvider.GetRequiredService<MainSessionViewModel>();
        this.action_management = action_management;

        // Must exist before Init, which attaches the new notification manager to it.
        InfoViewModel = new InfoViewModel();

        Init();

        // Registered after Init, so the handlers can rely on control, NotificationManager and
        // PharmacyViewModel.
        RegisterMessageService();

        try
        {
            // A failed upgrade check is shown as an error but does not stop the start.
            control.CheckSoftwareUpgrades(true);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Can not check software upgrades: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }

        // With no current profile, the preferences dialog is opened on the thread pool and the
        // constructor does not wait for it. With a profile, the first device connection starts
        // instead.
        if (control.ProfileManager.CurrentProfile == null)
            Task.Run(ShowPreferencesDialog);
        else
            control.RunFirstConnection();

        // Only these three menus are built at start; the archive menu is left for the first update
        // that has a menu category.
        InitHelpMenu();
        InitValidationMenu();
        InitCannabisMenu();
    }

    private void RegisterMessageService()
    {
        // The handler awaits this class's Update before the two child view models see the same
        // arguments. Update refreshes NotificationManager and the menus first.
        WeakReferenceMessenger.Default.Register<ValueChangedMessage<UpdateArgs>>(this, async (_, m) =>
        {
            await Update(m.Value);
            MainSessionViewModel.Update(m.Value);
            PharmacyViewModel.Update(m.Value);
        });

        // Pending actions are matched by caller name. These dialogs open directly, with no save
        // reminder in front of them.
        WeakReferenceMessenger.Default.Register<ValueChangedMessage<PendingAction>>(this, (_, m) =>
        {
            var success = false;

            switch (m.Value.CallerFunction)
            {
                case "ShowPreference":
                    ShowPreferencesDialog();
                    success = true;
                    break;
                case "ShowAdditionalSubstance":
                    ShowAdditionalSubstancesDialog();
                    success = true;
                    break;
                default:
                    break;
            }
            // Only recognised caller names are deleted, so an action with any other name stays in
            // action_management.
            if (success)
            {
                action_management.DeletePending(m.Value);
            }
        });
    }

    #endregion ctor

    #region public and translated properties

    /// <summary>
    /// true, if a dialog is open or a dialog is active
    /// </summary>
    public bool IsDialogOpen => Dialog?.IsDialogOpen == true || IsDialogActive;

    /// <summary>
    /// true, if a dialog is open and no dialog is active
    /// </summary>
    public bool IsExtendedContentVisible => (Dialog?.IsDialogOpen == true) && !IsDialogActive;

    #endregion translated properties

    #region private and internal methods

    /// <summary>
    /// Loads the configuration, then creates the shared NotificationManager and gives it, together
    /// with control, to the child view models. NotificationManager must exist before SetAppControl
    /// and the PharmacyViewModel constructor run.
    /// </summary>
    private void Init()
    {

        Console.WriteLine("Start Init Config");
        var message_processing_service = App.ServiceProvider.GetRequiredService<MessageProcessingService>();
        try
        {
            Console.WriteLine("Start Control Windows");
            Console.WriteLine("End Start Control Windows");

            // Blocks the constructor until the configuration is loaded. GetAwaiter().GetResult()
            // rethrows the task's own exception rather than wrapping it in an AggregateException.
            control = App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().InitConfig(AppControl.ConfigurationPathManager.ConfigurationPath).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Cannot start control windows");

            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot start control window: {0}"), ex.Message);
            // NotificationManager is not made yet, so the message ends the start.
            ShowErrorMessage(msg, ex);
            return;
        }

        // The compact mode from the GUI settings is applied before any child view model is
        // created.
        App.SetCompactMode(control.GuiSettings.CompactMode);

        NotificationManager = new NotificationManager(control);

        InfoViewModel.AttachNotificationManager(NotificationManager);

        // When the notification manager's current dialog changes, focus returns to the substance
        // search box.
        NotificationManager.PropertyChanged += Notification_PropertyChanged;

        MainSessionViewModel.SetAppControl(control, NotificationManager);
        MainSessionViewModel.IsSubstanceEnabled = true;
        MainSessionViewModel.IsDataExchangeEnabled = true;
        MainSessionViewModel.TestConnected = Obrinex.Unix.Catalog.GetString("Connection established");
        PharmacyViewModel = new PharmacyViewModel(control, MainSessionViewModel, NotificationManager);
    }

    private void Notification_PropertyChanged(object sender, PropertyChangedEventArgs event_args)
    {
        if (event_args.PropertyName == nameof(NotificationManager.CurrentDialogViewModel))
        {
            MainSessionViewModel.IsSubstanceSearchAutoCompleteBoxFocused = true;
        }
    }

    /// <summary>
    /// Runs on the thread pool. It opens the query dialog by posting a reset update with
    /// ApoDialogType.Query, either at once or from the save reminder's callback when the report has
    /// unsaved changes.
    /// </summary>
    [RelayCommand]
    private async Task ShowArchive()
    {
        await Task.Run(() =>
        {
            try
            {
                // CanStartNewTask being false means the report has unsaved changes, so the user is
                // asked to save before the query dialog opens.
                if (!control.ProtocolManager.CanStartNewTask())
                {
                    // ask to save average spectra before showing query dialog
                    var save_update_args = new UpdateArgs();
                    save_update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
                    save_update_args.DialogArgs.Message = Obrinex.Unix.Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
                    save_update_args.DialogArgs.Title = Obrinex.Unix.Catalog.GetString("Note about saving");

                    NotificationManager.AddDialogViewModel(new RemindSavingViewModel(save_update_args, control, () =>
                    {
                        // this code will only run when the user clicks 'yes'/'save'
                        var query_update_args = UpdateArgs.GetResetArg();
                        query_update_args.DialogArgs.ApoDialogType = ApoDialogType.Query;
                        NotificationManager.AddMessage(query_update_args);
                    }));
                }
                else
                {
                    var query_update_args = UpdateArgs.GetResetArg();
                    query_update_args.DialogArgs.ApoDialogType = ApoDialogType.Query;
                    NotificationManager.AddMessage(query_update_args);
                }
            }
            catch (Exception ex)
            {
                var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open query dialog: {0}"), ex.Message);
                ShowErrorMessage(msg, ex);
            }
        });
    }

    /// <summary>
    /// Writes the message and the full exception to the console. It then shows an InfoDialog
    /// through the notification manager, or throws when that manager does not exist yet.
    /// </summary>
    private void ShowErrorMessage(string message, Exception ex)
    {
        Console.WriteLine(message);
        Console.WriteLine(ex.ToString());

        // Before Init has made the NotificationManager there is no window for the message: the
        // start ends with it, and the fatal error message shows it.
        if (NotificationManager is null)
        {
            throw new InvalidOperationException(message, ex);
        }

        NotificationManager.AddMessage(new UpdateArgs()
        {
            AnimationType = ProgramState.None,
            DialogArgs = new DialogArgs()
            {
                Message = message,
                Title = Obrinex.Unix.Catalog.GetString("Error"),
                StandardDialogType = StandardDialogType.InfoDialog,
                WriteErrorToConsole = true,
                Exception = ex
            }
        });
    }

    /// <summary>
    /// Opens preferences either at once or after the save reminder. Either way, the substance
    /// search is cleared first.
    /// </summary>
    [RelayCommand]
    private void ShowPreferences()
    {
        try
        {
            if (!control.ProtocolManager.CanStartNewTask())
            {
                // ask to save average spectra before showing preferences dialog
                var save_update_args = new UpdateArgs();
                save_update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
                save_update_args.DialogArgs.Message = Obrinex.Unix.Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
                save_update_args.DialogArgs.Title = Obrinex.Unix.Catalog.GetString("Note about saving");

                NotificationManager.AddDialogViewModel(new RemindSavingViewModel(save_update_args, control, () =>
                {
                    // this code will only run when the user clicks 'yes'/'save'
                    MainSessionViewModel.ClearSubstanceSearch();
                    ShowPreferencesDialog();
                }));
            }
            else
            {
                MainSessionViewModel.ClearSubstanceSearch();
                ShowPreferencesDialog();
            }
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open preferences dialog: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Public, and has no save check of its own: the constructor and the messenger handler call it
    /// directly. It clears the substance search and selection, then asks the notification manager
    /// for the preferences dialog.
    /// </summary>
    public void ShowPreferencesDialog()
    {       
        MainSessionViewModel.ClearSubstanceSearch();
        control.ResetSubstanceSelection();

        var update_arg = new UpdateArgs();
        update_arg.DialogArgs.ApoDialogType = ApoDialogType.Preferences;
        NotificationManager.AddMessage(update_arg);
    }

    /// <summary>
    /// Same save-reminder pattern as ShowPreferences, leading to the substance extension dialog.
    /// </summary>
    [RelayCommand]
    private void ShowAdditionalSubstance()
    {
        try
        {
            if (!control.ProtocolManager.CanStartNewTask())
            {
                // ask to save average spectra before showing substance dialog
                var save_update_args = new UpdateArgs();
                save_update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
                save_update_args.DialogArgs.Message = Obrinex.Unix.Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
                save_update_args.DialogArgs.Title = Obrinex.Unix.Catalog.GetString("Note about saving");

                NotificationManager.AddDialogViewModel(new RemindSavingViewModel(save_update_args, control, () =>
                {
                    // this code will only run when the user clicks 'yes'/'save'
                    MainSessionViewModel.ClearSubstanceSearch();
                    ShowAdditionalSubstancesDialog();
                }));
            }
            else
            {
                MainSessionViewModel.ClearSubstanceSearch();
                ShowAdditionalSubstancesDialog();
            }
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open substance dialog: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Clears the search and the core's substance selection before the substance extension dialog
    /// is requested.
    /// </summary>
    public void ShowAdditionalSubstancesDialog()
    {
        MainSessionViewModel.ClearSubstanceSearch();

        control.ResetSubstanceSelection();

        NotificationManager.AddMessage(new UpdateArgs
        {
            DialogArgs = new DialogArgs
            {
                ApoDialogType = ApoDialogType.SubstanceExtension,
            },
        });
    }

    /// <summary>
    /// With an unsaved report, quitting happens only from the save reminder's callback; otherwise
    /// it happens at once.
    /// </summary>
    [RelayCommand]
    private void RequestQuit()
    {
        try
        {
            if (!control.ProtocolManager.CanStartNewTask())
            {
                // ask to save average spectra before quitting
                var save_update_args = new UpdateArgs();
                save_update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
                save_update_args.DialogArgs.Message = Obrinex.Unix.Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
                save_update_args.DialogArgs.Title = Obrinex.Unix.Catalog.GetString("Note about saving");

                NotificationManager.AddDialogViewModel(new RemindSavingViewModel(save_update_args, control, () =>
                {
                    // this code will only run when the user clicks 'yes'/'save'
                    Quit();
                }));
            }
            else
                Quit();
        }
        catch (Exception ex)
        {
            var error = "Error while closing software: " + ex.Message;
            ShowErrorMessage(error, ex);
        }
    }

    /// <summary>
    /// The window is hidden first, then the core quits, and the device list is closed last.
    /// </summary>
    private void Quit()
    {
        // hide main window to avoid flickering while closing
        IsVisible = false;
        control.QuitApplication();

        Obrinex.SGS.DeviceList.Close();
    }

    /// <summary>
    /// Relays the current dialog's IsDialogOpen changes as changes of the two derived flags.
    /// </summary>
    private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DialogViewModel.IsDialogOpen))
        {
            OnPropertyChanged(nameof(IsDialogOpen));
            OnPropertyChanged(nameof(IsExtendedContentVisible));
        }
    }

    /// <summary>
    /// Generated hook that runs when Dialog changes. It unsubscribes from the old dialog before
    /// subscribing to the new one, so only the current dialog raises notifications here.
    /// </summary>
    partial void OnDialogChanged(DialogViewModel oldValue, DialogViewModel newValue)
    {
        if (oldValue != null)
            oldValue.PropertyChanged -= OnChildPropertyChanged;

        if (newValue != null)
            newValue.PropertyChanged += OnChildPropertyChanged;

        OnPropertyChanged(nameof(Dialog));
    }

    /// <summary>
    /// Enabled only while there is no successful connection; see SetMenuEnable.
    /// </summary>
    [RelayCommand]
    private void Connect()
    {
        try
        {
            // restart the connection
            control.Reconnect();
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Can not connect device: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Every update message first goes to the notification manager. Menus are rebuilt only when
    /// args.Menu is not None. Status bar and animation state change only when the message carries
    /// them. The region and module visibility flags are recomputed on every call.
    /// </summary>
    public async Task Update(UpdateArgs args)
    {
        NotificationManager.AddMessage(args);

        // Busy means the core reports busy, or the splash screen dialog is open.
        bool is_busy = control.GlobalStates.Busy || NotificationManager.SplashScreenView?.IsDialogOpen == true;

        if (IsBusy != is_busy)
        {
            // IsBusy is set synchronously on the UI thread, because this handler can run on
            // another thread.
            Dispatcher.UIThread.Invoke(() =>
            {
                bool tmp = is_busy;
                IsBusy = is_busy;
                return tmp;
            });
        }


        if (args.Menu != UpdateCategory.None)
        {
            try
            {
                Action actionToInvoke = () => {
                    InitHelpMenu();
                    InitCannabisMenu();
                    InitValidationMenu();
                    InitArchiveMenu();
                };

                // On the UI thread the menus are rebuilt inline. From any other thread the rebuild
                // is queued at Background priority and awaited.
                if (Dispatcher.UIThread.CheckAccess())
                {
                    actionToInvoke();
                }
                else
                {
                    await Dispatcher.UIThread.InvokeAsync(actionToInvoke, DispatcherPriority.Background);
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("A Main Window View action has been canceled.");
            }
            catch (Exception e)
            {
                // A failed menu rebuild is only logged, so the enable flags and the temperature
                // text below are still refreshed.
                Console.WriteLine(e);
            }


            SetMenuEnable();
            UpdateDeviceTemperature();
        }

        if (args.StatusBarInfo != null)
            UpdateStateSection(args);

        if (args.AnimationType != ProgramState.None)
            InfoViewModel.SetState(args);


        // Read again on every message, so a profile or module change shows up without a menu
        // update.
        IsDachRegion = control.ProfileManager.IsGermanProtocolRegion;
        AllSampleFieldsVisible = !control.ProfileManager.IsSupportedCountry(ReportCountryType.Switzerland);
        IsSubstanceButtonVisible = IsDachRegion && !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
        IsHelpButtonVisible = !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
        IsArchiveButtonVisible = !control.FileSystem.WindowsProfileChanged;
    }

    /// <summary>
    /// The base condition is: no quit requested, not referencing, and not busy. For example, when
    /// the device is connected and idle, every flag is true except CanConnectExecute, which needs
    /// ConnectionSuccess to be false.
    /// </summary>
    private void SetMenuEnable()
    {
        var enabled = !control.GlobalStates.QuitRequested && !control.MeasurementManager.IsReferencing && !control.GlobalStates.Busy;

        CanArchiveExecute = enabled;
        CanQueryExecute = enabled;
        CanHelpExecute = enabled;
        CanCannabisExecute = enabled;
        CanInfoExecute = enabled;
        CanSettingsExecute = enabled;

        CanConnectExecute = enabled && !control.GlobalStates.ConnectionSuccess;
        CanSubstanceExecute = enabled && (control.ProfileManager?.CurrentProfile?.HasSubstances ?? false);
        // Reset needs a live connection and at least one externally referenced finder.
        CanResetExecute = enabled && control.GlobalStates.ConnectionSuccess && control.MeasurementManager.Finder.IsAnyFinderExternalReferenced;
        // Validation stays enabled if at least one of the ident or quantifier module settings is
        // not a test version.
        CanValidationExecute = enabled
            && (control.IdentModuleSettings.TestVersion == false
                || control.QuantifierModuleSettings.TestVersion == false);
        IsEnabledWithSubstances = enabled && (control.ProfileManager?.CurrentProfile?.HasSubstances ?? false);
    }

    /// <summary>
    /// Any missing link in the chain from control to the device yields NaN, which clears the text.
    /// </summary>
    private void UpdateDeviceTemperature()
    {
        var temperature = control?.MeasurementManager?.Finder?.Device?.LastTemperature ?? double.NaN;

        if (double.IsNaN(temperature))
        {
            DeviceTemperatureText = string.Empty;
        }
        else
        {
            // Formatted with one decimal place in the current culture: for example, 21.44 becomes
            // "| 21.4°C".
            DeviceTemperatureText = $"| {temperature:F1}°C";
        }
    }

    /// <summary>
    /// Drops any status update stamped earlier than the last one applied; an equal stamp still
    /// passes. A null field in the status info keeps the value already shown.
    /// </summary>
    private void UpdateStateSection(UpdateArgs update_arg)
    {
        if (last_update > update_arg.TimeStamp)
            return;

        last_update = update_arg.TimeStamp;
        if (update_arg.StatusBarInfo.State != null)
            DeviceStateText = update_arg.StatusBarInfo.State;

        if (update_arg.StatusBarInfo.DeviceInfoText != null)
            DeviceInfoText = update_arg.StatusBarInfo.DeviceInfoText;

        if (update_arg.StatusBarInfo.Progress != null)
            Progress = (double)update_arg.StatusBarInfo.Progress;

        if (update_arg.StatusBarInfo.ProgressBarVisible != null)
            ProgressBarVisible = (bool)update_arg.StatusBarInfo.ProgressBarVisible;
    }

    [RelayCommand]
    private void ShowAboutDialog()
    {
        try
        {
            // The about dialog opens only when the core's protocol save check allows it.
            if (control.StartCheckProtocolSaveState())
                control.ShowAboutDialog();
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open about dialog: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    public void ResetReferencing()
    {
        try
        {
            control.ResetReferences();
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot reset referencing: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Sets the help menu flags from the available modules, the device type and the locale. When
    /// there is no current profile, IsOnlineHelpAvailable keeps its previous value.
    /// </summary>
    private void InitHelpMenu()
    {
        var is_windows = AppControl.IsWindosOS;
        var ident = control.GlobalStates.IsIdentModuleAvailable;
        if (control.ProfileManager.CurrentProfile != null)
        {
            var country = control.ProfileManager.CurrentProfile.ReportCountry;
            IsOnlineHelpAvailable = control.DocumentManager.UriManager.IsOnlineHelpAvailable(country);
        }

        // True only for the German locale, which both the additional test entry and the admission
        // form entry require.
        var test = control.Locale == CatalogLocale.LocaleType.DE_DE;

        var is_es20 = control.MeasurementManager.Finder.IsES20;

        var pdf_loaded = control.SubstanceManager.Pdfs.IsUpdatingSubstancePdfs;

        var trl_loaded = control.SubstanceManager.IsUpdatingDocuments;

        IsAdditionalTestAvailable = ident && test;
        IsSubscribedSubstancesAvailable = ident;
        // The sample-insert list is not offered when the finder reports an ES20 device.
        IsSubscribedSubstancesWithSampleInsertAvailable = ident && !is_es20;
        IsUpdateChangesAvailable = ident;
        IsAdmissionFormForSubstancesAvailable = ident && test;
        IsCheckForUpgradesAvailable = is_windows;
    }

    /// <summary>
    /// Picks the manual from the modules present: quantifier alone gives the cannabis manual, ident
    /// and quantifier together give the combined manual, and anything else gives the standard
    /// manual.
    /// </summary>
    [RelayCommand]
    private void UserManualActivated()
    {
        try
        {
            if (control.GlobalStates.IsOnlyQuantifierModuleAvailable)
            {
                control.ShowPdf("cannabis_manual.pdf");
            }
            else if (control.GlobalStates.IsIdentModuleAvailable && control.GlobalStates.IsQuantifierModuleAvailable)
            {
                control.ShowPdf("combined_manual.pdf");
            }
            else
            {
                control.ShowPdf("manual.pdf");

            }
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Can not show pdf: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void OnlineHelpActivated()
    {
        try
        {
            control.OpenSupportUrl(UriReferrerId.HelpMenu);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open URL: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Clears the substance search and selection before the data backup dialog opens. The cannabis
    /// menu reuses this method for its Data Backup entry.
    /// </summary>
    [RelayCommand]
    private void ExportServiceDataActivated()
    {
        try
        {
            MainSessionViewModel.ClearSubstanceSearch();
            control.ResetSubstanceSelection();
            control.ShowDataBackupDialog();
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open backup dialog: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void ShowOrderFormActivated()
    {
        try
        {
            control.ShowPdf("orderform.pdf");
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open PDF: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void ShowSubscribedSubstances()
    {
        try
        {
            control.DocumentManager.ShowSubstancePdf(PdfListType.Available);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open PDF: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void ShowSubscribedSubstancesWithInsertSample()
    {
        try
        {
            control.DocumentManager.ShowSubstancePdf(PdfListType.Insert);

        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open PDF: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void ShowUpdateChanges()
    {
        try
        {
            control.DocumentManager.ShowSubstancePdf(PdfListType.Added);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open PDF: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void ShowAdditionalTests()
    {
        try
        {
            control.ShowAdditionalTestPdf(AnalysisType.Identification, null);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open PDF: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    [RelayCommand]
    private void OnUpgradeSoftwareActivated()
    {
        try
        {  
            // when action is activated by the user: override if update is already in progress
            control.CheckSoftwareUpgrades(false);
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Can not check software upgrades: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Merges the validated classifiers of the available modules into a dictionary keyed by name,
    /// sorts them by name with the default string comparer, and makes one entry per name.
    /// </summary>
    private void InitValidationMenu()
    {
        ValidationMenuItems.Clear();

        var trl_loaded = control.SubstanceManager.IsUpdatingDocuments;
        // Keyed by classifier name. A name that the ident and quantifier lists share keeps the
        // ident module's entry.
        var classifierTuples = new Dictionary<string, AnalysisType>();

        if (control.GlobalStates.IsIdentModuleAvailable)
        {
            foreach (var toAdd in control.IdentModuleSettings.ValidatedClassifiers)
                classifierTuples.TryAdd(toAdd, AnalysisType.Identification);
        }
        if (control.GlobalStates.IsQuantifierModuleAvailable)
        {
            foreach (var toAdd in control.QuantifierModuleSettings.ValidatedClassifiers)
                classifierTuples.TryAdd(toAdd, AnalysisType.Quantification);
        }
        classifierTuples = classifierTuples
            .OrderBy(m => m.Key)
            .ToDictionary(m => m.Key, m => m.Value);

        if (classifierTuples.Keys.Count > 0)
        {
            foreach (var model_name in classifierTuples.Keys)
            {
                // Each command captures its own model_name and looks up the analysis type when it
                // runs, so it opens that classifier's document with the matching module.
                var MenuItem = new MenuItemViewModel
                {
                    Command = new RelayCommand(() => ShowValidationDocument(classifierTuples[model_name], model_name)),
                    Header = model_name
                };
                ValidationMenuItems.Add(MenuItem);
            }
        }
        else
        {
            // Shown, with no command, when neither module provides a validated classifier.
            var MenuItem = new MenuItemViewModel
            {
                Command = null,
                Header = Obrinex.Unix.Catalog.GetString("Not available")
            };
            ValidationMenuItems.Add(MenuItem);
        }
    }
    
    private void ShowValidationDocument(AnalysisType analysis_type, string model_class)
    {
        try
        {
            control.ShowValidationDocument(analysis_type, model_class);
        }
        catch (Exception ex)
        {
            var msg = $"Cannot open validation document for analysis type {analysis_type} with model class {model_class}:\n{ex.Message}";
            ShowErrorMessage(msg, ex);
        }
    }

    /// <summary>
    /// Builds the cannabis menu in this order: manual and data backup (quantifier only), one
    /// documentation entry per additionally tested classifier (whenever the quantifier is present),
    /// and, on Windows, the upgrade check (quantifier only). The availability flags set here are
    /// only ever set to true.
    /// </summary>
    private void InitCannabisMenu()
    {
        CannabisMenuItems.Clear(); 
        
        var is_windows = AppControl.IsWindosOS;
        var quant = control.GlobalStates.IsQuantifierModuleAvailable;
        var only_quant = control.GlobalStates.IsOnlyQuantifierModuleAvailable;

        var trl_loaded = control.SubstanceManager.IsUpdatingDocuments;

        var classifiers = new List<string>();
        if (quant)
        {
            classifiers.AddRange(control.QuantifierModuleSettings.AdditionalTestedClassifiers);
        }

        if (only_quant)
        {
            CannabisMenuItems.Add(new MenuItemViewModel
            {
                Command = new RelayCommand(ShowUserManualCannabis),
                Header = Obrinex.Unix.Catalog.GetString("Operating Manual")
            });
            IsCannabisUserManualAvailable = true;
            IsCannabisExportServiceDataAvailable = true;

            IsCannabisUserManualAvailable = true;
            CannabisMenuItems.Add(new MenuItemViewModel
            {
                Command = new RelayCommand(ExportServiceDataActivated),
                Header = Obrinex.Unix.Catalog.GetString("Data Backup")
            });
        }

        if (quant)
        {
            IsCannabisUserManualAvailable = true;

            foreach (var model_class in classifiers)
            {
                var HelpCommand = new RelayCommand<string>(ShowCannabisHelpDocument);

                var MenuItem = new MenuItemViewModel
                {
                    Command = new RelayCommand(async () =>
                    {
                        // Yielding means the PDF call runs in a later continuation rather than
                        // inside the command invocation.
                        await Task.Yield();
                        ShowCannabisHelpDocument(model_class);
                    }),
                    Header = string.Format(Obrinex.Unix.Catalog.GetString("Documentation {0}"), model_class)
                };
                CannabisMenuItems.Add(MenuItem);
            }
        }

        if(only_quant)
        {
            if (is_windows)
            {
                CannabisMenuItems.Add(new MenuItemViewModel
                {
                    Command = UpgradeSoftwareActivatedCommand,
                    Header = Obrinex.Unix.Catalog.GetString("Check for Upgrades")
                });
            }
        }
    }
    /// <summary>
    /// Unlike the command methods above, this and the next method catch no exceptions themselves.
    /// </summary>
    private void ShowUserManualCannabis()
    {
        control.ShowPdf("cannabis_manual.pdf");
    }
    private void ShowCannabisHelpDocument(string modelClass)
    {
        control.ShowAdditionalTestPdf(AnalysisType.Quantification, modelClass);
    }

    /// <summary>
    /// One entry per profile, each opening that profile's archive folder.
    /// </summary>
    private void InitArchiveMenu()
    {
        ArchiveMenuItems.Clear();

        foreach (var profile in control.ProfileManager.AllProfiles.Values)
        {
            var MenuItem = new MenuItemViewModel
            {
                Command = new RelayCommand(() => ArchivePreSelectionActivated(profile.ArchiveDirPath)),
                Header = Obrinex.Unix.Catalog.GetString(profile.Name.Replace("_", "__"))
            };
            ArchiveMenuItems.Add(MenuItem);
        }
    }
    /// <summary>
    /// Opens the folder through the main window's launcher. A missing main window and a missing
    /// folder are both reported as DirectoryNotFoundException.
    /// </summary>
    private void ArchivePreSelectionActivated(string path)
    {
        try
        {
            TopLevel top_level = TopLevel.GetTopLevel((Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);

            if (top_level == null || !System.IO.Directory.Exists(path))
                throw new System.IO.DirectoryNotFoundException(path);

            // The launch task is not awaited; the method returns as soon as the launch has
            // started.
            _ = top_level.Launcher.LaunchDirectoryInfoAsync(new System.IO.DirectoryInfo(path));
        }
        catch (Exception ex)
        {
            var msg = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open launcher: {0}"), ex.Message);
            ShowErrorMessage(msg, ex);
        }
        
    }

    #endregion private and internal methods
}
