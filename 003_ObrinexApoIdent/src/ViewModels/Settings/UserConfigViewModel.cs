/*
 * Manages configuration profiles in a settings dialog. Opening the add form clears the inputs;
 * adding then decodes the license block into a ProfileSettings, stores it in the profile manager's
 * AllProfiles and makes it current. Deleting removes the current profile and makes the first
 * remaining one current, or none. Adding and removing raise NeedReloadUser after CurrentProfile
 * has changed, and the add button follows LicenseText and UserName through their change hooks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.Common.IO;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels.Settings
{
    public partial class UserConfigViewModel : DialogViewModel
    {
        /// <summary>
        /// Raised with empty EventArgs after a profile was added or removed and CurrentProfile was
        /// reassigned.
        /// </summary>
        public event EventHandler NeedReloadUser;

        public UserConfigViewModel(AppControl app_control, NotificationLightManager notificationLightManager)
        : base(app_control)
        {
            SubNotificationManager = notificationLightManager;
        }

        [ObservableProperty]
        public partial string LicenseText { get; set; }

        [ObservableProperty]
        public partial string UserName { get; set; }

        [ObservableProperty]
        public partial bool IsAskDeleteUserVisible { get; set; }

        [ObservableProperty]
        public partial bool IsProfileAddOpen { get; set; }

        [ObservableProperty]
        public partial string ErrorMessage { get; set; }

        [ObservableProperty]
        public partial bool IsAddUserConfigEnabled { get; set; }

        [ObservableProperty]
        public partial bool IsUserNameFocused { get; set; }

        [ObservableProperty]
        public partial string AskDeleteText { get; set; }

        [RelayCommand]
        private void DeleteProfile()
        {
            IsAskDeleteUserVisible = true;
            AskDeleteText = string.Format(Catalog.GetString("Are you sure you want to delete the profile '{0}'?"), UserName);

            // The last argument passes RemoveProfile to the question as a callback; this method
            // keeps no reference to the question.
            _ = new QuestionViewModel
            (
                Catalog.GetString("Remove current configuration profile"),
                AskDeleteText,
                string.Empty,
                null,
                null,
                () => RemoveProfile()
            );
        }

        partial void OnLicenseTextChanged(string oldValue, string newValue) =>
            IsAddUserConfigEnabled = CheckUserInput();

        partial void OnUserNameChanged(string oldValue, string newValue) =>
            IsAddUserConfigEnabled = CheckUserInput();

        /// <summary>
        /// Both fields must be non-empty, but whitespace counts as input: UserName " " enables
        /// adding, though the stored name is trimmed.
        /// </summary>
        private bool CheckUserInput()
        {
            if (string.IsNullOrEmpty(LicenseText)) return false;
            if (string.IsNullOrEmpty(UserName)) return false;

            return true;
        }

        [RelayCommand]
        private async Task StartAddConfig()
        {
            // Clearing both fields fires the change hooks when they held text, which disables
            // adding until both are typed again.
            LicenseText = string.Empty;
            UserName = string.Empty;
            IsProfileAddOpen = true;

            // Focus is requested after a 200 ms delay on the UI thread at Background priority, so
            // it comes after the form has been opened.
            await Task.Delay(200);
            await Dispatcher.UIThread.InvokeAsync(() => IsUserNameFocused = true, DispatcherPriority.Background);
        }

        [RelayCommand]
        private void AddUserConfig()
        {
            try
            {
                string[] license_data;

                try
                {
                    // The decoded value must be a string array. Any other type throws
                    // InvalidCastException, which the general catch below reports with its
                    // message.
                    license_data = (string[])Base64AddressData.Decode(LicenseText);

                    // Entries 0 to 5 are read later, so at least six are needed. With five entries
                    // the plain Exception thrown here goes to the general catch and shows this
                    // text.
                    if (license_data.Length < 6)
                    {
                        throw new Exception(Catalog.GetString("Unexpected license block entry count."));
                    }

                    // This parse only validates entry 5 with the invariant culture, so a bad date
                    // is reported as an invalid key and never reaches the outer catch. The date is
                    // parsed again when the profile is built.
                    _ = DateTime.Parse(license_data[5], CultureInfo.InvariantCulture); // Check date format
                }
                catch (Exception ex) when (ex is ArgumentOutOfRangeException or FormatException)
                {
                    Console.WriteLine("Cannot decrypt license key: {0}", ex);
                    this.ErrorMessage = Catalog.GetString("The license key is not valid. Please check your input.");

                    return;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot decrypt license key: {0}", ex);
                    this.ErrorMessage = Catalog.GetString("Cannot decode license block:") + " " + ex.Message;

                    return;
                }

                // The new profile becomes current only after it has been stored in AllProfiles.
                ProfileSettings new_profile = new ProfileSettings()
                {
                    Name = UserName.Trim(),
                    CustomerNumber = license_data[0],
                    Company = license_data[1],
                    Street = license_data[2],
                    Town = license_data[3],
                    ArchiveDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify), ApoIdentInfo.NAME, Catalog.GetString("Archive"), FileIOHelper.ConvertToValidFilename(UserName)),
                    Base64ConversionCreator = license_data[4],
                    Base64ConversionTimestamp = DateTime.Parse(license_data[5], CultureInfo.InvariantCulture),
                    FileNameStart = ApoIdentCommon.ApoConfig.Enums.FilenameStartTypes.SubstanceName
                };

                // The first real profile ends demo mode. The flag is cleared and every existing
                // profile is dropped before the duplicate check, so no demo profile can block the
                // name.
                if (this.control.ProfileManager.IsDemoVersion)
                {
                    this.control.ProfileManager.IsDemoVersion = false;
                    this.control.ProfileManager.AllProfiles.Clear();
                }

                // Names are compared ignoring case; the dictionary key below and the stored Name
                // are both trimmed.
                if (this.control.ProfileManager.AllProfiles.Values.Any(profile => profile.Name != null && profile.Name.Equals(new_profile.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    // The message shows the untrimmed input, while the comparison used the trimmed
                    // name.
                    ErrorMessage = string.Format(Catalog.GetString("A configuration profile with name \"{0}\" already exists."), UserName);
                    return;
                }

                // Key and Name are both UserName.Trim(), so " Main " is stored as "Main";
                // RemoveProfile relies on this.
                this.control.ProfileManager.AllProfiles.Add(UserName.Trim(), new_profile);
                this.control.ProfileManager.CurrentProfile = new_profile;

                // The form closes and the event fires only on success. Every earlier failure
                // returns with ErrorMessage set or ends in the outer catch.
                IsProfileAddOpen = false;
                NeedReloadUser?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                // Failures outside the decoding block, for example while building the profile or
                // updating the profile manager, go to ShowErrorMessage instead of ErrorMessage.
                string error_msg = string.Format(Catalog.GetString("Cannot add configuration profile: {0}"), ex.Message);
                this.ShowErrorMessage(error_msg, ex);
            }
        }

        [RelayCommand]
        private void CancelAddUserConfig()
        {
            IsProfileAddOpen = false;
            // StartAddConfig does not clear ErrorMessage, so clearing it here keeps an old error
            // from appearing when the form is opened next.
            this.ErrorMessage = string.Empty;
        }

        [RelayCommand]
        private void RemoveProfile()
        {
            // Removal is by the current profile's Name, which is the trimmed name used as key.
            control.ProfileManager.AllProfiles.Remove(control.ProfileManager.CurrentProfile.Name);

            // If profiles remain, the keys are copied into a list so the first one in the
            // enumeration order of Keys can be picked as current; if none remain, CurrentProfile
            // becomes null.
            if (control.ProfileManager.AllProfiles.Count > 0)
            {
                List<string> keys = [.. control.ProfileManager.AllProfiles.Keys];
                string first_key = keys[0];
                control.ProfileManager.CurrentProfile = control.ProfileManager.AllProfiles[first_key];
            }
            else
            {
                control.ProfileManager.CurrentProfile = null;
            }

            IsAskDeleteUserVisible = false;
            NeedReloadUser?.Invoke(this, new EventArgs());
        }

        [RelayCommand]
        private void CancelDeleteProfile() => IsAskDeleteUserVisible = false;
    }
}
