/*
 * Backs a yes/no question dialog with an optional don't-show-again checkbox. The caller supplies a
 * close callback and either a plain OK callback or one taking a bool, and the constructor chosen
 * decides which OK field is set, leaving the other null. The Yes, No and close commands each pass
 * the checkbox state to the close callback first, then invoke the matching OK callback, then call
 * Confirm from the base class.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class QuestionViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string dontShowAgainMessage;

        [ObservableProperty]
        private bool isDontShowAgainMessageVisible;

        [ObservableProperty]
        private bool dontShowAgain;

        /// <summary>
        /// Every command passes this the current DontShowAgain value before any OK callback runs.
        /// </summary>
        private readonly Action<bool> close_action;
        private Action ok_action;
        private Action<bool> ok_action_with_result;

        public QuestionViewModel(string title, string message, string dont_show_again_messsage, AppControl apo_ident_app_control, Action<bool> close_action, Action ok_action) : base(apo_ident_app_control)
        {
            // A null or empty title is replaced by the localized "Information" string, while a
            // whitespace-only title is kept as given.
            if (title == null || title == string.Empty)
            {
                Title = Catalog.GetString("Information");
            }
            else
            {
                Title = title;
            }

            Message = message;

            DontShowAgainMessage = dont_show_again_messsage;
            if (!string.IsNullOrEmpty(DontShowAgainMessage))
            {
                IsDontShowAgainMessageVisible = true;
            }

            this.close_action = close_action;
            this.ok_action = ok_action;
        }

        public QuestionViewModel(string title, string message, string dont_show_again_messsage, AppControl apo_ident_app_control, Action<bool> close_action, Action<bool> ok_action) : base(apo_ident_app_control)
        {
            if (title == null || title == string.Empty)
            {
                Title = Catalog.GetString("Information");
            }
            else
            {
                Title = title;
            }

            Message = message;

            DontShowAgainMessage = dont_show_again_messsage;
            if (!string.IsNullOrEmpty(DontShowAgainMessage))
            {
                IsDontShowAgainMessageVisible = true;
            }

            this.close_action = close_action;
            this.ok_action_with_result = ok_action;
        }

        [RelayCommand]
        private void CloseQuestionMessage()
        {
            this.close_action?.Invoke(DontShowAgain);
            // Closing the window counts as a no answer: the bool callback gets false and the plain
            // OK callback is not called. Nothing here catches exceptions, so a throwing callback
            // skips Confirm.
            this.ok_action_with_result?.Invoke(false);
            Confirm();
        }

        [RelayCommand]
        private void YesAction()
        {
            try
            {
                this.close_action?.Invoke(DontShowAgain);
                // At most one of these two calls does anything, since each constructor sets only
                // one of the OK fields.
                this.ok_action?.Invoke();
                this.ok_action_with_result?.Invoke(true);
                Confirm();
            }
            catch (Exception ex)
            {
                // An exception from any callback skips Confirm and is reported through
                // ShowErrorMessage, with the exception message appended to the localized text.
                string message = string.Format(Catalog.GetString("Error at closing action in question dialog {0}"), ex.Message);
                ShowErrorMessage(message, ex);
            }
        }

        [RelayCommand]
        private void NoAction()
        {
            try
            {
                this.close_action?.Invoke(DontShowAgain);
                this.ok_action_with_result?.Invoke(false);

                Confirm();
            }
            catch (Exception ex)
            {
                string message = string.Format(Catalog.GetString("Error while closing question dialog {0}"), ex.Message);
                ShowErrorMessage(message, ex);
            }
        }
    }
}
