/*
 * Copies the current configuration profile, ident-module, software-upgrade, GUI and label-printer
 * settings from AppControl into observable properties, and writes user edits straight back to
 * those settings objects through the generated On...Changed hooks. The shared IsUpdating flag is
 * raised while values flow from the model into the properties, so the guarded hooks skip
 * write-back and nested refreshes during a reload. The constructor registers a sub notification
 * manager under NAME, stashes the settings and makes sure a current profile exists. It then runs
 * the Init methods, which fill item lists and help texts, before the Update methods, which select
 * values from them. Dependent enable and visibility flags are recomputed by refreshing after
 * changes of profile, protocol type, report country or printer. CloseSettings runs the
 * duplicate-archive and demo checks, unstashes and saves the configuration, and unregisters the
 * sub manager whether or not those steps succeed.
 */
namespace Obrinex.ApoIdent.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.ApplicationLifetimes;
    using Avalonia.Platform.Storage;

    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;

    using Obrinex.Common.I18n;
    using Obrinex.Common.IO;
    using Obrinex.Unix;

    using Obrinex.ApoIdentCommon.ApoConfig;
    using Obrinex.ApoIdentCommon.ApoConfig.Enums;
    using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
    using Obrinex.ApoIdentCommon.ApoConfig.Internationalization;

    using Obrinex.ApoIdentCore;
    using Obrinex.ApoIdentCore.Reporting.LabelPrint;
    using Obrinex.ApoIdentCommon.SoftwareUpgrader;

    using Obrinex.ApoIdent.Services;
    using Obrinex.ApoIdent.ViewModels.MessageViewModels;
    using Obrinex.ApoIdent.ViewModels.Settings;

    using LocaleType = Obrinex.Common.I18n.CatalogLocale.LocaleType;

    public partial class PreferencesViewModel : DialogViewModel
    {
        /// <summary>
        /// Key under which the sub notification manager is registered with and unregistered from
        /// the parent manager; the label-printer commands also pass it to AppControl.
        /// </summary>
        private const string NAME = "Preferences";

        /// <summary>
        /// All profiles known to the profile manager, rebuilt by InitUserProfilesCombobox;
        /// SelectedUserProfile is chosen from this list.
        /// </summary>
        [ObservableProperty]
        private List<ProfileSettings> userProfiles = null!;

        [ObservableProperty]
        private ProfileSettings selectedUserProfile = null!;

        [ObservableProperty]
        private string customerID = null!;

        [ObservableProperty]
        private string companyName = null!;

        [ObservableProperty]
        private string street = null!;

        [ObservableProperty]
        private string zipCodeTown = null!;

        [ObservableProperty]
        private string archivePath = null!;

        [ObservableProperty]
        private string dataExchangePath = null!;

        [ObservableProperty]
        private string identModuleIpAddress = null!;

        /// <summary>
        /// Port kept as text for the input box; OnIdentModuleTcpPortChanged parses it into
        /// IdentModuleSettings.TcpPort, where an empty box is stored as -1.
        /// </summary>
        [ObservableProperty]
        private string identModuleTcpPort = null!;

        [ObservableProperty]
        private bool isIdentModulSettingsEnable;

        /// <summary>
        /// Every RemoteModuleLocationTypes value, filled by SetIdentModuleSettings as the choices
        /// for SelectedIdentModuleLocationsType.
        /// </summary>
        [ObservableProperty]
        private List<RemoteModuleLocationTypes> identModuleLocationsTypesItems = null!;

        [ObservableProperty]
        private RemoteModuleLocationTypes selectedIdentModuleLocationsType;

        /// <summary>
        /// True whenever the module location is anything other than Local; recomputed by
        /// UpdateIdentModuleSettings after each location change.
        /// </summary>
        [ObservableProperty]
        private bool isExtendedIdentModuleSettingEnable;

        [ObservableProperty]
        private bool isProfileAddOpen;

        [ObservableProperty]
        private bool isMessageOpen;

        /// <summary>
        /// Child view model for adding a profile; it is replaced when the add overlay is cancelled,
        /// and its NeedReloadUser event is wired to NeedUpdate.
        /// </summary>
        [ObservableProperty]
        private UserConfigViewModel userConfigViewModel = null!;

        [ObservableProperty]
        private bool isDataExchangeSelected;

        [ObservableProperty]
        private bool hasErrorDataExchangeDirectory;

        [ObservableProperty]
        private bool isDachRegion;

        [ObservableProperty]
        private bool allSampleFieldsVisible;

        [ObservableProperty]
        private bool canDeleteUserProfile;

        [ObservableProperty]
        private bool canRenameUserProfile;

        /// <summary>
        /// Manager that holds this dialog's sub manager registration; CheckForDemoVersion posts its
        /// notice here rather than on SubNotificationManager.
        /// </summary>
        private NotificationManager parent_notification_manager;

        [ObservableProperty]
        public bool isBakResignationChecked;

        [ObservableProperty]
        private bool isBakDesignationEnable;

        [ObservableProperty]
        private bool isBakDesignationIsVisible;

        [ObservableProperty]
        private string bakDesignationInfoTitle = null!;

        [ObservableProperty]
        private string bakDesignationInfoMessage = null!;

        [ObservableProperty]
        public bool isShowDifferenceBackprojectionsChecked;

        [ObservableProperty]
        private bool isShowDifferenceBackprojectionsEnable;

        [ObservableProperty]
        private bool isShowDifferenceBackprojectionsVisible;

        [ObservableProperty]
        private string showDifferenceBackprojectionsInfoTitle = null!;

        [ObservableProperty]
        private string showDifferenceBackprojectionsInfoMessage = null!;

        [ObservableProperty]
        public bool isAdditionalTestMandatoryChecked;

        [ObservableProperty]
        private bool isAdditionalTestsMandatoryEnable;

        [ObservableProperty]
        private bool _isAdditionalTestMandatoryIsVisible;

        [ObservableProperty]
        private string additionalTestsMandatoryInfoTitle = null!;

        [ObservableProperty]
        private string additionalTestsMandatoryInfoMessage = null!;

        [ObservableProperty]
        public bool isPrintValidationInProtocolChecked;

        [ObservableProperty]
        private bool isPrintValidationInProtocolEnable;

        [ObservableProperty]
        private bool isPrintValidationInProtocolVisible;

        [ObservableProperty]
        private string printValidationInProtocolInfoTitle = null!;

        [ObservableProperty]
        private string printValidationInProtocolInfoMessage = null!;

        /// <summary>
        /// Localized display strings of FilenameStartTypes, not the enum values; the selection is
        /// parsed back into the enum in OnSelectedFilenameStartTypeChanged.
        /// </summary>
        [ObservableProperty]
        private List<string> filenameStartTypesItems = null!;

        [ObservableProperty]
        private string selectedFilenameStartType = null!;

        [ObservableProperty]
        private List<ProtocolType> protocolTypeItems = null!;

        [ObservableProperty]
        private ProtocolType selectedProtocolType;

        [ObservableProperty]
        private bool isProtocolTypeVisible;

        [ObservableProperty]
        private List<ReportCountryType> reportCountryTypesItem = null!;

        [ObservableProperty]
        private ReportCountryType selectedReportCountryType;

        [ObservableProperty]
        public bool isCertificationControlChecked;

        [ObservableProperty]
        private bool isCertificationControlEnable;

        [ObservableProperty]
        private bool isCertificationControlVisible;

        [ObservableProperty]
        private string certificationControlInfoTitle = null!;

        [ObservableProperty]
        private string certificationControlInfoMessage = null!;

        [ObservableProperty]
        private bool isAutomaticallyCheckForUpgradesChecked;

        [ObservableProperty]
        private string automaticallyCheckForUpgradesInfoTitle = null!;

        [ObservableProperty]
        private string automaticallyCheckForUpgradesInfoMessage = null!;

        [ObservableProperty]
        private int searchAfterDelayInDays;

        [ObservableProperty]
        private bool isSoftwareUpgradeVisible;

        [ObservableProperty]
        private bool isSoftwareUpgradeSearchAfterDelayEnable;

        [ObservableProperty]
        private bool isCompactModeChecked;

        [ObservableProperty]
        private string compactModeInfoTitle = null!;

        [ObservableProperty]
        private string compactModeInfoMessage = null!;

        [ObservableProperty]
        private bool isPrinterSettingsVisible = true;

        /// <summary>
        /// Enum values in the same order as the localized PrinterOrientations strings; used to map
        /// a selected string back to its PrinterOrientation.
        /// </summary>
        private List<PrinterOrientation> PrinterOrientationItems = null!;

        [ObservableProperty]
        private List<string> printerNames = null!;

        [ObservableProperty]
        private string selectedPrinterName = null!;

        [ObservableProperty]
        private List<string> paperSizes = null!;

        [ObservableProperty]
        private string selectedPaperSize = null!;

        [ObservableProperty]
        private bool hasPrinter;

        [ObservableProperty]
        private List<string> printerOrientations = null!;

        [ObservableProperty]
        private string selectedPrinterOrientation = null!;

        /// <summary>
        /// Label offsets, paper height and width in millimetres, and scale, mirrored from
        /// LabelPrinterSettings; each hook writes its value back unless IsUpdating is set.
        /// </summary>
        [ObservableProperty]
        private double labelPrinterXOffset;

        [ObservableProperty]
        private double labelPrinterPaperHeight;

        [ObservableProperty]
        private double labelPrinterPaperWidth;

        [ObservableProperty]
        private double labelPrinterYOffset;

        [ObservableProperty]
        private double labelPrinterScalingFactor;

        /// <summary>
        /// Order matters: settings are stashed before any edit, AddDemoProfile runs before anything
        /// reads CurrentProfile, and the Init methods fill item lists and help texts before the
        /// Update methods select values from them.
        /// </summary>
        public PreferencesViewModel(AppControl control, NotificationManager parent_notification_manager)
            : base(control)
        {
            try
            {
                // Dialogs opened from this view model, such as the rename dialog and the archive
                // conflict message, are hosted by this sub manager.
                SubNotificationManager = new NotificationLightManager();

                this.parent_notification_manager = parent_notification_manager;
                this.parent_notification_manager.RegisterSubManager(SubNotificationManager, NAME);

                // Paired with the UnstashSettings call in CloseSettings.
                this.control.StashSettings();

                // The Update methods dereference CurrentProfile without null checks, so a default
                // profile is created first when none exists.
                AddDemoProfile();

                UserConfigViewModel = new UserConfigViewModel(this.control, SubNotificationManager);
                UserConfigViewModel.NeedReloadUser += NeedUpdate;

                InitUserSettings();
                InitSoftwareSettings();
                InitPrinterSettings();
                UpdateUserSettings();
                UpdateSoftwareSettings();
                UpdatePrinterSettings();
            }
            catch (Exception)
            {
                // Undo the registration made above so a failed construction leaves nothing
                // registered under NAME, then rethrow to the caller.
                this.parent_notification_manager?.UnRegisterSubManager(NAME);
                throw;
            }
        }

        /// <summary>
        /// Handler for UserConfigViewModel.NeedReloadUser: rebuilds the profile list first, then
        /// reloads the fields from the current profile so the selection matches an item in the
        /// refreshed list.
        /// </summary>
        private void NeedUpdate(object? sender, EventArgs e)
        {
            InitUserProfilesCombobox();
			UpdateUserSettings();
        }
        #region Common settings

        /// <summary>
        /// Guard raised while model values are copied into properties; the guarded change hooks
        /// return early while it is true, so a refresh neither writes back nor starts another
        /// refresh.
        /// </summary>
        private bool IsUpdating { get; set; }

        [RelayCommand]
        private void CloseSettings()
        {
            // Steps run in this order and an exception in any of them skips the rest: the two
            // checks only post messages, UnstashSettings pairs with the constructor's
            // StashSettings, the finder takes the current profile's directory, and the config is
            // saved before Confirm, SetReadyForSubstanceInput and RunFirstConnection are called.
            try
            {
                CheckForDemoVersion();
                CheckDirectoryEntriesForDoubleEntries();
                control.UnstashSettings();
                control.MeasurementManager.Finder.UpdateReferencingDir(control.ProfileManager.CurrentProfile);
                control.SaveConfig();
                base.Confirm();
                control.SetReadyForSubstanceInput();
                control.RunFirstConnection();
            }
            catch (Exception ex)
            {
                // Any failure is shown with its message instead of escaping the command.
                string msg = string.Format(Catalog.GetString("Error while closing preferences dialog. \n{0}"), ex.Message);
                ShowErrorMessage(msg, ex);
            }
            finally
            {
                // Runs on success and on failure, so the sub manager registered in the constructor
                // is removed whenever this command ends.
                this.parent_notification_manager.UnRegisterSubManager(NAME);
            }

        }

        [RelayCommand]
        public async Task RenameUserProfile()
        {
            // The rename dialog is hosted by SubNotificationManager and awaited until it
            // completes.
            var dlg = new RenameUserConfigViewModel(control);
            SubNotificationManager.AddDialogViewModel(dlg);
            await dlg.WaitAsync();
            // A current profile name that differs from the dialog's old name means the rename went
            // through; the list, the fields and the stash are then refreshed. An unchanged name
            // reloads nothing.
            if (dlg.OldUserConfigName != control.ProfileManager.CurrentProfile.Name)
            {
                InitUserProfilesCombobox();
                UpdateUserSettings();
                control.StashSettings();
            }
        }

        private void CheckForDemoVersion()
        {
            // Without a demo version there is nothing to report.
            if (!control.ProfileManager.IsDemoVersion)
            {
                return;
            }

            // Added to the parent notification manager rather than SubNotificationManager, which
            // the finally block of CloseSettings unregisters right after this check.
            var mv = new MessageViewModel(control, Catalog.GetString("Invalid Address Data"), ProfileManager.DEMO_VERSION_NOTE);
            this.parent_notification_manager.AddDialogViewModel(mv);
        }

        private void CheckDirectoryEntriesForDoubleEntries()
        {
            if (control.ProfileManager.CurrentProfile is null)
            {
                return;
            }

            // Maps an archive directory path to the names of the profiles that use it; each
            // directory is added at most once.
            var conflicting_profiles = new Dictionary<string, List<string>>();

            // Profiles with IgnoreMissingArchive set are skipped both as the first profile of a
            // pair and as its partner in the Any check below.
            foreach (ProfileSettings profile1 in control.ProfileManager.AllProfiles.Values.Where(profile1 => !profile1.IgnoreMissingArchive))
            {
                // Example: profiles A and B share path /x and C uses /y. For A, B matches, so /x
                // is recorded with A and B. For B, /x is already a key, so Any is false and
                // Dictionary.Add is not called twice for the same key, which would throw. C finds
                // no partner.
                if (control.ProfileManager.AllProfiles.Values.Any(profile2 => profile1.Name != profile2.Name && !profile2.IgnoreMissingArchive &&
                                                                              !conflicting_profiles.ContainsKey(profile1.ArchiveDirPath) && profile1.ArchiveDirPath == profile2.ArchiveDirPath))
                {
                    var users = new List<string>();

                    // Collects the names of every profile with this path, deduplicated by name;
                    // this inner query does not filter on IgnoreMissingArchive, so such profiles
                    // still appear in the listed users.
                    foreach (ProfileSettings profile3 in control.ProfileManager.AllProfiles.Values.Where(profile3 => profile1.ArchiveDirPath == profile3.ArchiveDirPath)
                                                                                                  .Where(profile3 => !users.Contains(profile3.Name)))
                    {
                        users.Add(profile3.Name);
                    }

                    conflicting_profiles.Add(profile1.ArchiveDirPath, users);
                }
            }

            // The message starts with the warning text and then lists each conflicting directory
            // followed by its profile names, each on its own line indented with a dash.
            if (conflicting_profiles.Count > 0)
            {
                var sb = new StringBuilder();

                sb.Append(Catalog.GetString("One of the archive directories is used by more than one configuration profile. This is not recommended and is known to cause problems in archive queries. " +
                                            "The following list shows possible conflicts:"));
                sb.AppendLine();

                foreach ((string dir_name, List<string> users) in conflicting_profiles)
                {
                    sb.AppendLine();

                    sb.AppendLine(string.Format(Catalog.GetString("Archive \"{0}\" is used by:"), dir_name));

                    foreach (string user in users)
                    {
                        sb.AppendLine("    -" + user);
                    }
                }

                var mv = new MessageViewModel(control, Catalog.GetString("Information"), sb.ToString());
                // Added to SubNotificationManager and then shown explicitly with Show.
                SubNotificationManager.AddDialogViewModel(mv);
                mv.Show();
            }
        }

        /// <summary>
        /// Loads ident-module settings into the properties; a TcpPort of -1 or lower shows as an
        /// empty box. No IsUpdating guard is raised here, so these assignments also run their
        /// change hooks, which write the values back to IdentModuleSettings.
        /// </summary>
        private void SetIdentModuleSettings()
        {
            IsIdentModulSettingsEnable = control.GlobalStates.IsIdentModuleAvailable;
            IdentModuleLocationsTypesItems = Enum.GetValues<RemoteModuleLocationTypes>().ToList();
            SelectedIdentModuleLocationsType = control.IdentModuleSettings.ModuleLocation;
            IdentModuleIpAddress = control.IdentModuleSettings.Url;
            IdentModuleTcpPort = control.IdentModuleSettings.TcpPort > -1 ? control.IdentModuleSettings.TcpPort.ToString() : string.Empty;
            UpdateIdentModuleSettings();
        }

        private void UpdateIdentModuleSettings()
        {
            // Example: Local disables the extended fields, and any other location enables them.
            IsExtendedIdentModuleSettingEnable = control.IdentModuleSettings.ModuleLocation != RemoteModuleLocationTypes.Local;
        }

        /// <summary>
        /// No IsUpdating guard: every change to the text writes the URL straight to
        /// IdentModuleSettings.
        /// </summary>
        partial void OnIdentModuleIpAddressChanged(string oldValue, string newValue)
        {
            control.IdentModuleSettings.Url = newValue;
        }

        /// <summary>
        /// Empty or whitespace text stores -1. Otherwise the text is parsed with the invariant
        /// culture: "8080" stores 8080, while text that does not parse, such as "80a", stores 0
        /// because int.TryParse sets its out value to 0 on failure.
        /// </summary>
        partial void OnIdentModuleTcpPortChanged(string oldValue, string newValue)
        {
            int port = -1;
            if (!string.IsNullOrWhiteSpace(newValue))
            {
                int.TryParse(newValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out port);
            }

            control.IdentModuleSettings.TcpPort = port;
        }

        /// <summary>
        /// Stores the new location and recomputes IsExtendedIdentModuleSettingEnable, so switching
        /// away from Local enables the extended fields at once.
        /// </summary>
        partial void OnSelectedIdentModuleLocationsTypeChanged(RemoteModuleLocationTypes oldValue, RemoteModuleLocationTypes newValue)
        {
            control.IdentModuleSettings.ModuleLocation = newValue;
            UpdateIdentModuleSettings();
        }

        [RelayCommand]
        private void AddProfile()
        {
            // Opens the add-profile overlay; CancelAddProfile closes it again.
            IsProfileAddOpen = true;
        }

        [RelayCommand]
        private void CancelAddProfile()
        {
            // Replaces the add-profile view model with a fresh one when the overlay is cancelled.
            UserConfigViewModel.NeedReloadUser -= NeedUpdate;
            // The handler was detached from the old instance just above, so the discarded view
            // model can no longer call NeedUpdate; the new one is subscribed next.
            UserConfigViewModel = new UserConfigViewModel(this.control, SubNotificationManager);
            UserConfigViewModel.NeedReloadUser += NeedUpdate;
            IsProfileAddOpen = false;
        }

        #endregion

        #region User settings

        private void AddDemoProfile()
        {
            // Only runs when no profile is current; an existing current profile is left untouched.
            if (control.ProfileManager.CurrentProfile is not null)
            {
                return;
            }

            // The archive path is Desktop / ApoIdentInfo.NAME / localized "Archive" / the default
            // name made into a valid filename; DoNotVerify returns the Desktop path without
            // checking that the folder exists.
            control.ProfileManager.CurrentProfile = new ProfileSettings
            {
                Name = ProfileSettings.DEFAULT_NAME,
                CustomerNumber = ProfileSettings.DEFAULT_CUSTOMER_NUMBER,
                Company = ProfileSettings.DEFAULT_COMPANY,
                Street = ProfileSettings.DEFAULT_STREET,
                Town = ProfileSettings.DEFAULT_TOWN,
                ArchiveDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify), ApoIdentInfo.NAME, Catalog.GetString("Archive"),
                                              FileIOHelper.ConvertToValidFilename(ProfileSettings.DEFAULT_NAME)),
            };

            // Registered under its name so it also appears in the profile list built by
            // InitUserProfilesCombobox.
            control.ProfileManager.AllProfiles.Add(control.ProfileManager.CurrentProfile.Name, control.ProfileManager.CurrentProfile);
        }

        private void InitUserSettings()
        {
            InitUserProfilesCombobox();
            IsDachRegion = control.ProfileManager.IsGermanProtocolRegion;
            // AllSampleFieldsVisible is false whenever Switzerland is a supported report country.
            AllSampleFieldsVisible = !control.ProfileManager.IsSupportedCountry(ReportCountryType.Switzerland);
            InitFileStartNames();
            InitBakMarkingHelp();
            InitProtocolTypes();
            InitReportCountry();
            InitShowDifferenceBackprojectionHelp();
            InitAdditionalTestMandatoryHelp();
            InitPrintValidationInProtocolHelp();
            InitCertificationControlHelp();
        }

        private void InitUserProfilesCombobox()
        {
            IsUpdating = true;
            // Snapshot of the profile values; profiles added to AllProfiles later appear only
            // after this method runs again.
            UserProfiles = control.ProfileManager.AllProfiles.Values.ToList();
            // Example: with a single profile deletion is disabled; renaming is also disabled while
            // the current profile has the default name, such as the one made by AddDemoProfile.
            CanDeleteUserProfile = UserProfiles.Count > 1;
            CanRenameUserProfile = UserProfiles.Count > 0 && control.ProfileManager.CurrentProfile is not null && control.ProfileManager.CurrentProfile.Name != ProfileSettings.DEFAULT_NAME;
            IsUpdating = false;
        }

        private void UpdateUserSettings()
        {
            IsUpdating = true;
            // Setting the selection here does not switch profiles again, because
            // OnSelectedUserProfileChanged returns while IsUpdating is true.
            SelectedUserProfile = control.ProfileManager.CurrentProfile;
            CustomerID = control.ProfileManager.CurrentProfile.CustomerNumber;
            CompanyName = control.ProfileManager.CurrentProfile.Company;
            Street = control.ProfileManager.CurrentProfile.Street;
            ZipCodeTown = control.ProfileManager.CurrentProfile.Town;
            // OnArchivePathChanged has no guard, so this assignment also writes the same path back
            // to the current profile.
            ArchivePath = control.ProfileManager.CurrentProfile.ArchiveDirPath;
            // The checkbox and selector helpers read Locale, ReportCountry and the protocol type,
            // so they recompute which options are enabled and visible for the profile that is now
            // current.
            UpdateBakMarkingCheckBox();
            UpdateShowDifferenceBackprojectionsCheckBox();
            UpdateIsAdditionalTestMandatoryCheckBox();
            UpdateIsPrintValidationInProtocolCheckBox();
            UpdateIsCertificationControlCheckBox();
            UpdateFileStartNames();
            UpdateProtocolTypes();
            UpdateReportCountríes();
            IsUpdating = false;
        }

        partial void OnSelectedUserProfileChanged(ProfileSettings oldValue, ProfileSettings newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // A selection made by the user makes that profile current and reloads every field from
            // it.
            control.ProfileManager.CurrentProfile = newValue;
            UpdateUserSettings();
        }

        partial void OnArchivePathChanged(string oldValue, string newValue)
        {
            // No IsUpdating guard: typing in the archive box writes the current profile directly.
            control.ProfileManager.CurrentProfile.ArchiveDirPath = newValue;
        }

        partial void OnDataExchangePathChanged(string oldValue, string newValue)
        {
            control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath = newValue;
            // Directory.Exists returns false for an empty or null path, so an unset directory is
            // flagged as an error too.
            HasErrorDataExchangeDirectory = !Directory.Exists(control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath);
        }

        private void InitBakMarkingHelp()
        {
            BakDesignationInfoTitle = Catalog.GetString("BAK Designation");
            BakDesignationInfoMessage = Catalog.GetString("If you choose this option, then the BAK marking will be shown and appears on the test report and on the print label.");
        }

        private void UpdateBakMarkingCheckBox()
        {
            // Enabled only when the profile allows BAK marking and more than the quantifier module
            // is available; shown only for the DE_DE locale under the same module condition.
            IsBakDesignationEnable = control.ProfileManager.CurrentProfile.IsBakMarkingUsable && !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
            IsBakDesignationIsVisible = control.Locale == LocaleType.DE_DE && !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
            IsBakResignationChecked = control.ProfileManager.CurrentProfile.BakMarking.IsActive;
        }

        partial void OnIsBakResignationCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.ProfileManager.CurrentProfile.BakMarking.IsActive = newValue;
        }

        private void InitShowDifferenceBackprojectionHelp()
        {
            ShowDifferenceBackprojectionsInfoTitle = Catalog.GetString("Show differences of back-projections");
            ShowDifferenceBackprojectionsInfoMessage = Catalog.GetString("Select this option if you want to see the difference line between the following spectra:\n" +
                                                                         "    - The back-projection of the acquired spectrum\n" +
                                                                         "    - The back-projection of the substance reference spectrum\n" +
                                                                         "Please note the changed scaling for the displayed difference line.");
        }

        private void UpdateShowDifferenceBackprojectionsCheckBox()
        {
            // Visible unless only the quantifier module is available; the checked state always
            // comes from the profile's ShowDifference flag.
            bool is_visible = !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
            IsShowDifferenceBackprojectionsVisible = is_visible;
            IsShowDifferenceBackprojectionsChecked = control.ProfileManager.CurrentProfile.ShowDifference;
        }

        partial void OnIsShowDifferenceBackprojectionsCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.ProfileManager.CurrentProfile.ShowDifference = newValue;
        }

        private void InitAdditionalTestMandatoryHelp()
        {
            AdditionalTestsMandatoryInfoTitle = Catalog.GetString("Additional Tests mandatory");
            AdditionalTestsMandatoryInfoMessage = Catalog.GetString("If you choose this option, then the complementary tests / identity tests will become mandatory for creating the test report.");
        }

        private void UpdateIsAdditionalTestMandatoryCheckBox()
        {
            // Shown only for DE_DE and when more than the quantifier module is available.
            bool is_visible = control.Locale == LocaleType.DE_DE;
            is_visible = is_visible && !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
            IsAdditionalTestMandatoryIsVisible = is_visible;
            IsAdditionalTestMandatoryChecked = control.ProfileManager.CurrentProfile.AdditionalTest.IsMandatoryForComplementaryTest;
        }

        partial void OnIsAdditionalTestMandatoryCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.ProfileManager.CurrentProfile.AdditionalTest.IsMandatoryForComplementaryTest = newValue;
        }

        private void InitPrintValidationInProtocolHelp()
        {
            PrintValidationInProtocolInfoTitle = Catalog.GetString("Print Validation in Test Report");
            PrintValidationInProtocolInfoMessage = Catalog.GetString("If you choose this option, then parts of the validation document will be inserted into the test report.");
        }

        private void UpdateIsPrintValidationInProtocolCheckBox()
        {
            // Disabled when GreatBritain is the report country; OnSelectedReportCountryTypeChanged
            // refreshes this after a country change.
            IsPrintValidationInProtocolEnable = control.ProfileManager.CurrentProfile.ReportCountry != ReportCountryType.GreatBritain;
            IsPrintValidationInProtocolVisible = control.Locale == LocaleType.DE_DE && !control.GlobalStates.IsOnlyQuantifierModuleAvailable;
            IsPrintValidationInProtocolChecked = control.ProfileManager.CurrentProfile.PrintValidationWhitinProtocol;
        }

        partial void OnIsPrintValidationInProtocolCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.ProfileManager.CurrentProfile.PrintValidationWhitinProtocol = newValue;
        }

        private void InitFileStartNames()
        {
            // Display strings fill the list, so the selection round-trips through xGetI18nString
            // and xParseToI18nEnum.
            FilenameStartTypesItems = [.. Enum.GetValues<FilenameStartTypes>().Select(item => item.xGetI18nString())];
        }

        private void UpdateFileStartNames()
        {
            SelectedFilenameStartType = control.ProfileManager.CurrentProfile.FileNameStart.xGetI18nString();
        }

        partial void OnSelectedFilenameStartTypeChanged(string oldValue, string newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Maps the localized text back to its FilenameStartTypes value before storing it in
            // the profile.
            control.ProfileManager.CurrentProfile.FileNameStart = (FilenameStartTypes)I18NEnumExtension.xParseToI18nEnum(newValue, typeof(FilenameStartTypes));
        }

        private void InitProtocolTypes()
        {
            ProtocolTypeItems = Enum.GetValues<ProtocolType>().ToList();
            // Also fills the data exchange path and its error flag; UpdateProtocolTypes sets both
            // again from the current profile.
            DataExchangePath = control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath;
            HasErrorDataExchangeDirectory = !Directory.Exists(control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath);
        }

        private void UpdateProtocolTypes()
        {
            // The protocol selector is shown only for DE_DE; the data-exchange fields count as
            // selected only when the profile uses a third-party protocol and the selector is
            // visible.
            bool is_visible = control.Locale == LocaleType.DE_DE;
            IsProtocolTypeVisible = is_visible;
            ProfileSettings profile = control.ProfileManager.CurrentProfile;
            SelectedProtocolType = profile.ExchangeData.ProtocolType;
            IsDataExchangeSelected = profile.AdditionalTest.IsThirdPartyProtocol && is_visible;
            DataExchangePath = profile.ExchangeData.WorkingDirPath;
            HasErrorDataExchangeDirectory = !Directory.Exists(control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath);
        }

        /// <summary>
        /// Bound to the protocol combobox's selection event rather than a property hook; the args
        /// are not read, and SelectedProtocolType supplies the choice.
        /// </summary>
        [RelayCommand]
        private void SelectionChanged(SelectionChangedEventArgs args)
        {
            if (IsUpdating)
            {
                return;
            }

            // Replaces the profile's whole ExchangeData with the object DataExchange.Create
            // returns for the type, then marks the protocol as third-party for any type other than
            // ApoIdent.
            control.ProfileManager.CurrentProfile.ExchangeData = DataExchange.Create(SelectedProtocolType);
            control.ProfileManager.CurrentProfile.AdditionalTest.IsThirdPartyProtocol = control.ProfileManager.CurrentProfile.ExchangeData.ProtocolType != ProtocolType.ApoIdent;
            // A full refresh follows because the data exchange path, IsDataExchangeSelected and
            // the certification control's enable flag all depend on the protocol.
            UpdateUserSettings();
        }

        private void InitReportCountry()
        {
            // The selectable countries come from I18n.GetReportCountries.
            ReportCountryTypesItem = I18n.GetReportCountries();
        }

        private void UpdateReportCountríes()
        {
            SelectedReportCountryType = control.ProfileManager.CurrentProfile.ReportCountry;
        }

        partial void OnSelectedReportCountryTypeChanged(ReportCountryType oldValue, ReportCountryType newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Print validation and certification control depend on the country, so all fields are
            // refreshed.
            control.ProfileManager.CurrentProfile.ReportCountry = newValue;
            UpdateUserSettings();
        }

        private void InitCertificationControlHelp()
        {
            CertificationControlInfoTitle = Catalog.GetString("Certification Control");
            CertificationControlInfoMessage = Catalog.GetString("If you choose this option, the certification control according to § 6 ApBetrO will be activated and output in the test report.");
        }

        private void UpdateIsCertificationControlCheckBox()
        {
            // Enabled only for Germany with the ApoIdent protocol, while visibility depends only
            // on the DE_DE locale; for example Germany with a third-party protocol under DE_DE
            // shows the box but disabled.
            bool is_visible = control.ProfileManager.CurrentProfile.ReportCountry == ReportCountryType.Germany
                              && control.ProfileManager.CurrentProfile.ExchangeData.ProtocolType == ProtocolType.ApoIdent;
            IsCertificationControlEnable = is_visible;
            is_visible = control.Locale == LocaleType.DE_DE;
            IsCertificationControlVisible = is_visible;
            IsCertificationControlChecked = control.ProfileManager.CurrentProfile.CertificationControl;
        }

        partial void OnIsCertificationControlCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.ProfileManager.CurrentProfile.CertificationControl = newValue;
        }
        #endregion

        #region Software settings

        private void InitSoftwareSettings()
        {
            // Upgrade options are shown only when AppControl.IsWindosOS is true.
            IsSoftwareUpgradeVisible = AppControl.IsWindosOS;
            AutomaticallyCheckForUpgradesInfoTitle = Catalog.GetString("Automatically check for upgrades");
            AutomaticallyCheckForUpgradesInfoMessage = Catalog.GetString("If you choose this option, then the Apo-Ident software will look up possible upgrades online automatically and download them for installation.");
            InitCompactMode();
        }

        private void UpdateSoftwareSettings()
        {
            IsUpdating = true;
            IsAutomaticallyCheckForUpgradesChecked = control.SoftwareUpgradeSettings.SearchAutomatically;
            // The delay field is enabled only while automatic search is on.
            IsSoftwareUpgradeSearchAfterDelayEnable = control.SoftwareUpgradeSettings.SearchAutomatically;
            SearchAfterDelayInDays = control.SoftwareUpgradeSettings.DelayInDays;
            IsCompactModeChecked = control.GuiSettings.CompactMode;
            IsUpdating = false;
        }

        private void InitCompactMode()
        {
            CompactModeInfoTitle = Catalog.GetString("Compact mode (low resolution)");
            CompactModeInfoMessage = Catalog.GetString("Enable this option on screens with a low resolution (e.g. 1366x768). " +
                                                       "It reduces the height of headers, sections and fonts so the whole window fits on smaller displays.");
        }

        partial void OnIsAutomaticallyCheckForUpgradesCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.SoftwareUpgradeSettings.SearchAutomatically = newValue;
            // Refreshing makes the delay field's enable state follow the new value.
            UpdateSoftwareSettings();
        }

        partial void OnSearchAfterDelayInDaysChanged(int oldValue, int newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // The delay is copied to the upgrade settings exactly as entered.
            control.SoftwareUpgradeSettings.DelayInDays = newValue;
        }

        partial void OnIsCompactModeCheckedChanged(bool oldValue, bool newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.GuiSettings.CompactMode = newValue;
            // Stored in GuiSettings and applied at once through App.SetCompactMode.
            App.SetCompactMode(newValue);
        }

        #endregion

        #region Common settings

        [RelayCommand]
        private async Task SelectArchivePath()
        {
            // The folder picker needs the TopLevel of the main window taken from the classic
            // desktop lifetime.
            var top_level = TopLevel.GetTopLevel((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            try
            {
                // Starts in My Documents unless the profile's archive path is set and the folder
                // exists.
                string proposed_start_dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                if (!string.IsNullOrEmpty(control.ProfileManager.CurrentProfile.ArchiveDirPath)
                    && Directory.Exists(control.ProfileManager.CurrentProfile.ArchiveDirPath))
                {
                    proposed_start_dir = control.ProfileManager.CurrentProfile.ArchiveDirPath;
                }

                var selected_path = await top_level.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
                {
                    Title = Catalog.GetString("Select archive directory"),
                    AllowMultiple = false,
                    SuggestedStartLocation = await top_level.StorageProvider.TryGetFolderFromPathAsync(proposed_start_dir),
                });

                // An empty result means the picker was cancelled; nothing is changed.
                if (selected_path.Count < 1)
                {
                    Console.WriteLine("Aborted archive path selection.");
                    return;
                }

                // TryGetLocalPath yields nothing for storage items without a local file-system
                // path; that case is raised as an error and shown by the catch block.
                string? archive_path = selected_path[0].TryGetLocalPath();
                if (string.IsNullOrEmpty(archive_path))
                {
                    throw new Exception(Catalog.GetString("Cannot get local archive path."));
                }

                ArchivePath = archive_path;
                control.ProfileManager.CurrentProfile.ArchiveDirPath = archive_path;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message, ex);
            }
        }

        [RelayCommand]
        private async Task SelectDataExchangePath()
        {
            try
            {
                var top_level = TopLevel.GetTopLevel((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // Same start rule as for the archive: My Documents unless the current working
                // directory is set and exists.
                string proposed_start_dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                if (!string.IsNullOrEmpty(control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath)
                    && Directory.Exists(control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath))
                {
                    proposed_start_dir = control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath;
                }

                var selected_path = await top_level.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
                {
                    Title = Catalog.GetString("Select data exchange directory"),
                    AllowMultiple = false,
                    SuggestedStartLocation = await top_level.StorageProvider.TryGetFolderFromPathAsync(proposed_start_dir),
                });

                if (selected_path.Count < 1)
                {
                    Console.WriteLine("Aborted data exchange path selection.");
                    return;
                }

                string? data_exchange_path = selected_path[0].TryGetLocalPath();
                if (string.IsNullOrEmpty(data_exchange_path))
                {
                    throw new Exception(Catalog.GetString("Cannot get data exchange path path."));
                }

                // The profile is updated before DataExchangePath so the error flag is computed for
                // the newly chosen folder.
                control.ProfileManager.CurrentProfile.ExchangeData.WorkingDirPath = data_exchange_path;
                DataExchangePath = data_exchange_path;
                HasErrorDataExchangeDirectory = !Directory.Exists(DataExchangePath);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message, ex);
            }
        }

        #endregion

        #region Printer Settings
        /// <summary>
        /// Printer names are loaded and the stored name checked before the paper sizes, since the
        /// sizes are read for the configured printer.
        /// </summary>
        private void InitPrinterSettings()
        {
            PrinterNames = LabelPrinter.PrinterNames;
            PrinterOrientationItems = Enum.GetValues<PrinterOrientation>().ToList();
            PrinterOrientations = PrinterOrientationItems.Select(i => i.xGetI18nString()).ToList();
            CheckForValidPrinterName();
            UpdatePaperSizesComboBox();
        }

        private void UpdatePaperSizesComboBox()
        {
            IsUpdating = true;

            // Without a printer the dictionary holds a single NO_PAPER_SIZE entry of 0 by 0, and
            // that entry becomes the selected size.
            if (control.LabelPrinterSettings.HasPrinter)
            {
                control.CurrentPaperSizes = LabelPrinter.GetPaperSizes(control.LabelPrinterSettings.PrinterName);
            }
            else
            {
                control.CurrentPaperSizes = [];
                var ps = new PaperSize { Width = 0, Height = 0 };
                control.CurrentPaperSizes.Add(LabelPrinterSettings.NO_PAPER_SIZE, ps);

                control.LabelPrinterSettings.PaperSize = LabelPrinterSettings.NO_PAPER_SIZE;
            }

            PaperSizes = [.. control.CurrentPaperSizes.Keys];

            // A paper size the current printer does not offer is replaced by the first available
            // one; this relies on CurrentPaperSizes holding at least one entry, because First
            // throws on an empty sequence.
            if (!PaperSizes.Contains(control.LabelPrinterSettings.PaperSize))
            {
                string first_key = (from p in control.CurrentPaperSizes select p.Key).First();
                control.LabelPrinterSettings.PaperSize = first_key;
                var item = control.CurrentPaperSizes[control.LabelPrinterSettings.PaperSize];
                // System.Drawing.Printing.PaperSize measures in hundredths of an inch, so a width
                // of 400 becomes 400 × 25.4 / 100 = 101.6 mm.
                control.LabelPrinterSettings.PaperWidthMM = item.Width * 25.4 / 100.0;
                control.LabelPrinterSettings.PaperHeightMM = item.Height * 25.4 / 100.0;
            }

            IsUpdating = false;
        }

        private void UpdatePrinterSettings()
        {
            // Copies the label printer settings into the properties under IsUpdating, so none of
            // the printer hooks write back.
            IsUpdating = true;
            HasPrinter = control.LabelPrinterSettings.HasPrinter;
            SelectedPrinterName = control.LabelPrinterSettings.PrinterName;
            SelectedPaperSize = control.LabelPrinterSettings.PaperSize;
            SelectedPrinterOrientation = control.LabelPrinterSettings.Orientation.xGetI18nString();
            LabelPrinterScalingFactor = control.LabelPrinterSettings.Scale;
            LabelPrinterXOffset = control.LabelPrinterSettings.X_IndentMM;
            LabelPrinterYOffset = control.LabelPrinterSettings.Y_IndentMM;
            LabelPrinterPaperHeight = control.LabelPrinterSettings.PaperHeightMM;
            LabelPrinterPaperWidth = control.LabelPrinterSettings.PaperWidthMM;
            IsUpdating = false;
        }

        private void CheckForValidPrinterName()
        {
            // A stored printer name that is not among the installed printers is replaced by
            // NO_PRINTER, and the paper size is set to that value too.
            if (!PrinterNames.Contains(control.LabelPrinterSettings.PrinterName))
            {
                control.LabelPrinterSettings.PrinterName = LabelPrinterSettings.NO_PRINTER;
                control.LabelPrinterSettings.PaperSize = LabelPrinterSettings.NO_PRINTER;
            }
        }

        partial void OnSelectedPrinterNameChanged(string oldValue, string newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            try
            {
                // Paper sizes are rebuilt for the new printer, which may reset PaperSize and its
                // millimetre values, before the fields are reloaded.
                control.LabelPrinterSettings.PrinterName = newValue;
                UpdatePaperSizesComboBox();
                UpdatePrinterSettings();
            }
            catch (Exception ex)
            {
                // Errors while reading the new printer's paper sizes are shown instead of escaping
                // the generated property setter.
                ShowErrorMessage(string.Format(Catalog.GetString("Cannot change printer: {0}"), ex.Message), ex);
            }
        }

        [RelayCommand]
        private void ResetLabelPrinterSettings()
        {
            // After AppControl resets the settings, the fields are reloaded from them.
            control.ResetLabelPrinterSettings();
            UpdatePrinterSettings();
        }

        partial void OnSelectedPaperSizeChanged(string oldValue, string newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Width and height in millimetres are derived from the chosen size, e.g. a height of
            // 600 hundredths of an inch gives 152.4 mm, and the refresh then shows them in the
            // size boxes.
            control.LabelPrinterSettings.PaperSize = newValue;
            control.LabelPrinterSettings.PaperWidthMM = control.CurrentPaperSizes[control.LabelPrinterSettings.PaperSize].Width * 25.4 / 100.0;
            control.LabelPrinterSettings.PaperHeightMM = control.CurrentPaperSizes[control.LabelPrinterSettings.PaperSize].Height * 25.4 / 100.0;
            UpdatePrinterSettings();
        }

        partial void OnSelectedPrinterOrientationChanged(string oldValue, string newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Matches the selected string against each value's localized text to recover the
            // PrinterOrientation.
            var item = PrinterOrientationItems.First(x => x.xGetI18nString() == SelectedPrinterOrientation);
            control.LabelPrinterSettings.Orientation = item;
        }

        partial void OnLabelPrinterXOffsetChanged(double oldValue, double newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Each of these hooks copies its property value into LabelPrinterSettings unless
            // IsUpdating is set.
            control.LabelPrinterSettings.X_IndentMM = LabelPrinterXOffset;
        }

        partial void OnLabelPrinterPaperHeightChanged(double oldValue, double newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Editing the size by hand overrides the millimetre value derived from the selected
            // paper size until another size is chosen.
            control.LabelPrinterSettings.PaperHeightMM = LabelPrinterPaperHeight;
        }

        partial void OnLabelPrinterPaperWidthChanged(double oldValue, double newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // Same override as for the height, for the width.
            control.LabelPrinterSettings.PaperWidthMM = LabelPrinterPaperWidth;
        }

        partial void OnLabelPrinterYOffsetChanged(double oldValue, double newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            control.LabelPrinterSettings.Y_IndentMM = LabelPrinterYOffset;
        }

        partial void OnLabelPrinterScalingFactorChanged(double oldValue, double newValue)
        {
            if (IsUpdating)
            {
                return;
            }

            // The scaling factor is stored as entered.
            control.LabelPrinterSettings.Scale = LabelPrinterScalingFactor;
        }

        [RelayCommand]
        private void ShowLabelPrinterInfo()
        {
            try
            {
                // NAME is the key this dialog's sub manager is registered under with the parent
                // manager.
                control.ShowLabelPrinterInfo(NAME);
            }
            catch (Exception ex)
            {
                string msg = "Cannot show label printer info: " + ex.Message;
                ShowErrorMessage(msg, ex);
            }
        }

        [RelayCommand]
        private void TestLabelPrinting()
        {
            try
            {
                // Failures are reported through ShowErrorMessage with the exception message
                // appended.
                control.TestLabelPrinting(NAME);
            }
            catch (Exception ex)
            {
                string msg = "Cannot test label printing: " + ex.Message;
                ShowErrorMessage(msg, ex);
            }
        }

        [RelayCommand]
        private void ShowLabelPrinterSettings()
        {
            try
            {
                // Errors are shown in the same way as for the other printer commands.
                control.ShowLabelPrinterSettings(NAME);
            }
            catch (Exception ex)
            {
                string msg = "Cannot show label printer settings: " + ex.Message;
                ShowErrorMessage(msg, ex);
            }
        }
        #endregion
    }
}
