/*
 * Drives the reminder dialog that asks whether to save the test report. Each of the three buttons
 * passes its response type to CheckProtocolSave, which hands it to the control's
 * EndCheckProtocolSaveState. Depending on the bool that call returns, CheckProtocolSave runs the
 * follow-up action and reports the outcome to the optional bool callback. Confirm from the base
 * class is then called.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class RemindSavingViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string title;

        private Action follow_up_action;

        private Action cancel_action;

        private Action<bool> action_with_result;

        public RemindSavingViewModel(UpdateArgs args, AppControl control) : base(control)
        {
            Message = args.DialogArgs.Message;
            Title = args.DialogArgs.Title;
            IsDialogOpen = true;

            // If the update carries no FollowAction, the follow-up stays null. This constructor
            // sets no cancel or bool callback, so only the control's own save handling runs.
            if (args.FollowAction != null)
            {
                this.follow_up_action = args.FollowAction;
            }

            this.control = control;
        }

        public RemindSavingViewModel(UpdateArgs args, AppControl control, Action follow_up_action, Action cancel_action = null) : base(control)
        {
            Message = args.DialogArgs.Message;
            Title = args.DialogArgs.Title;
            this.follow_up_action = follow_up_action;
            this.cancel_action = cancel_action;
            IsDialogOpen = true;

            this.control = control;
        }

        public RemindSavingViewModel(UpdateArgs args, AppControl control, Action follow_up_action, Action cancel_action, Action<bool> action_with_result) : base(control)
        {
            Message = args.DialogArgs.Message;
            Title = args.DialogArgs.Title;
            this.follow_up_action = follow_up_action;
            this.cancel_action = cancel_action;
            IsDialogOpen = true;

            this.control = control;
            this.action_with_result = action_with_result;
        }

        [RelayCommand]
        private void Save()
        {
            CheckProtocolSave(Obrinex.GuiExtensions.Dialog.DialogRespnseType.ResponseYes);
            Confirm();
        }

        [RelayCommand]
        private void CancelAction()
        {
            CheckProtocolSave(Obrinex.GuiExtensions.Dialog.DialogRespnseType.ResponseCancel);
            // The cancel callback runs after the protocol check whatever the control returned; if
            // it throws, Confirm is not reached.
            this.cancel_action?.Invoke();
            Confirm();
        }

        [RelayCommand]
        private void CloseWithoutSave()
        {
            CheckProtocolSave(Obrinex.GuiExtensions.Dialog.DialogRespnseType.No);
            Confirm();
        }

        private void CheckProtocolSave(Obrinex.GuiExtensions.Dialog.DialogRespnseType state)
        {
            // Errors from the control or from either callback are caught here, so Save,
            // CancelAction and CloseWithoutSave always go on to their next step.
            try
            {
                // The follow-up runs whenever the control returns true, whichever button was
                // pressed, Cancel included. On false, only the bool callback hears about it, with
                // false.
                if (this.control.EndCheckProtocolSaveState(state))
                {
                    this.follow_up_action?.Invoke();
                    this.action_with_result?.Invoke(true);
                }
                else
                {
                    this.action_with_result?.Invoke(false);
                }
            }
            catch (Exception ex)
            {
                string error_message = string.Format(Catalog.GetString("An error occurred while saving the test report.\n{0}"), ex.Message);
                ShowErrorMessage(error_message, ex);
            }
        }
    }
}
