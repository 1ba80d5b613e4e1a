/*
 * Backs a simple dialog that shows a given title and message. When closed, it runs an optional
 * caller-supplied action and then confirms.
 */
using System;
using Obrinex.ApoIdentCore;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class AdditionalTestRecommendationViewModel : DialogViewModel
    {
        readonly Action close_action;

        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string title;

        public AdditionalTestRecommendationViewModel(AppControl control, string title, string message, Action close_action = null) : base(control)
        {
            Message = message;

            Title = title;

            // The dialog marks itself open as soon as it is constructed.
            IsDialogOpen = true;
            this.close_action = close_action;
        }

        [RelayCommand]
        private void CloseDialog()
        {
            try
            {
                // The close action runs before Confirm. If it throws, the error is shown and the
                // dialog is not confirmed.
                close_action?.Invoke();

                Confirm();
            }
            catch (Exception exception)
            {
                string msg = "Cannot close additional test recommendation info dialog: " + exception.Message;
                ShowErrorMessage(msg, exception);
            }
        }
    }
}
