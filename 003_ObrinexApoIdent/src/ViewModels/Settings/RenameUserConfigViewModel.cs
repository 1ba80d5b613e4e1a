/*
 * Lets the user rename the current configuration profile. Typing into NewUserConfigName toggles
 * IsRenameUserConfigEnabled through the generated change hook. The rename command trims the text
 * and rejects an empty or unchanged name. It then either reports a name clash in a message dialog
 * or renames the profile and confirms the dialog.
 */
namespace Obrinex.ApoIdent.ViewModels.Settings
{
    using System;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;
    using Obrinex.ApoIdentCore;
    using Obrinex.ApoIdent.ViewModels.MessageViewModels;
    using Obrinex.Unix;


    public partial class RenameUserConfigViewModel : DialogViewModel
    {
        [ObservableProperty]
        public string oldUserConfigName;

        [ObservableProperty]
        public string newUserConfigName;

        [ObservableProperty]
        private bool isRenameUserConfigEnabled;

        public RenameUserConfigViewModel(AppControl control)
            : base(control)
        {
            // Fields are set directly so the change hook does not run, which leaves the rename
            // disabled until the user types.
            this.oldUserConfigName = control.ProfileManager.CurrentProfile.Name;
            this.newUserConfigName = String.Empty;
        }

        [RelayCommand]
        public void RenameUserConfig()
        {
            string newName = (NewUserConfigName ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(newName) || newName == control.ProfileManager.CurrentProfile.Name)
            {
                return;
            }

            // An existing name leaves this dialog open and stacks an info message on top of it.
            if (this.control.ProfileManager.AllProfiles.ContainsKey(newName))
            {
                var messageViewModel = new MessageViewModel(control, Catalog.GetString("Info"),
                    string.Format(Catalog.GetString("A configuration profile with name \"{0}\" already exists."),
                                                                                                             newName));
                this.SubNotificationManager.AddDialogViewModel(messageViewModel);
            }
            else
            {
                this.control.RenameUserConfig(newName);
                Confirm();
            }
        }

        partial void OnNewUserConfigNameChanged(string oldValue, string newValue)
        {
            // A name of only spaces passes this check, but the command still ignores it after
            // trimming.
            if (string.IsNullOrEmpty(newValue) || newValue.Trim() == control.ProfileManager.CurrentProfile.Name)
            {
                IsRenameUserConfigEnabled = false;
            } else
            {
                IsRenameUserConfigEnabled = true;
            }
        }
    }
}
