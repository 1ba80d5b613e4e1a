/*
 * Backs an information dialog with a "don't show again" checkbox. When closed, it hands the
 * checkbox state to the caller's action and then confirms.
 */
using System;
using Obrinex.Unix;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class DontShowAgainInfoViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string title;
        [ObservableProperty]
        private string message;
        [ObservableProperty]
        private string dontShowAgainMessage;
        [ObservableProperty]
        private bool dontShowAgain;

        readonly Action<bool> close_action;

        public DontShowAgainInfoViewModel(string title, string message, string dont_show_again_message, AppControl apo_ident_app_control, Action<bool> close_action) : base(apo_ident_app_control)
        {
            // A null or empty title falls back to the translated "Information".
            Title = string.IsNullOrEmpty(title) ? Catalog.GetString("Information") : title;

            Message = message;

            DontShowAgainMessage = dont_show_again_message;

            this.close_action = close_action;
        }

        [RelayCommand]
        private void CloseDontShowAgainInfo()
        {
            try
            {
                // The callback receives the checkbox state so the caller can decide whether to
                // show this dialog later. If it throws, an error is shown and Confirm is skipped.
                close_action?.Invoke(DontShowAgain);

                Confirm();
            }
            catch (Exception exception)
            {
                string msg = string.Format(Catalog.GetString("Error occurred while closing do not show again dialog {0}"), exception.Message);
                ShowErrorMessage(msg, exception);
            }
        }
	}
}
