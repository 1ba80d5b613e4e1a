/*
 * Prompts for the password of the account named by Program.Login.ExecutionUser and passes it to
 * Program.Login.ChangeUser. The window closes only when that call returns without throwing;
 * otherwise the error is shown in a modal dialog and the window stays open for another try.
 */
using System;
using System.Security;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdent.Views.MessageViews;
using Obrinex.ApoIdentCore;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.Views
{
    public partial class LoginView : Window
    {
        private LoginViewModel login_view_model;

        public LoginView()
        {
            InitializeComponent();
            login_view_model = new LoginViewModel();
            login_view_model.UserName = Program.Login.ExecutionUser;
            login_view_model.Title = string.Format(Catalog.GetString("Login for Account: {0}"), Program.Login.ExecutionUser);
            DataContext = login_view_model;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // ChangeUser takes a SecureString, so the bound password text is copied into one
                // character by character; an empty password gives an empty SecureString.
                SecureString password = new SecureString();
                string text = login_view_model.Password;
                for (int index = 0; index < text.Length; index++)
                {
                    char character = text[index];
                    password.AppendChar(character);
                }
                Program.Login.ChangeUser(password);
                Close();
            }
            catch (Exception ex)
            {
                string message = string.Format(Catalog.GetString("Login failed: {0}"), ex.Message);
                MessageViewModel messageViewModel = new MessageViewModel((AppControl)null, Catalog.GetString("Error"), message);
                // The dialog is owned by this window; its task isn't awaited, so the handler
                // returns at once.
                new MessageWindow { DataContext = messageViewModel }.ShowDialog(this);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
