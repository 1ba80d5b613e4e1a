/*
 * Holds the user name, password and title for a login view as observable properties, each
 * generated with change notification.
 */
using Obrinex.ApoIdent.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class LoginViewModel
        : ObservableObject
    {
        [ObservableProperty]    
        private string password;
        [ObservableProperty]
        private string title;
        [ObservableProperty]
        private string userName;

        public LoginViewModel()
        {
        }
    }
}
