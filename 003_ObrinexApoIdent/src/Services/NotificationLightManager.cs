/*
 * Shows dialogs one at a time through CurrentDialogViewModel and queues the rest.
 * AddDialogViewModel shows a dialog at once when nothing or only the splash screen is shown, and
 * otherwise queues it. SetNextViewModel watches the shown dialog's IsDialogOpen; when it turns
 * false, the next queued dialog is shown, or, once the queue is empty, the splash screen comes
 * back if it is still set. For example, with A shown, B and C are queued; closing A shows B,
 * closing B shows C, and closing C clears the current dialog.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls.Notifications;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;

namespace Obrinex.ApoIdent.Services
{
    public partial class NotificationLightManager : ObservableRecipient
    {

        private SplashScreenViewModel splash_screen_view_model = default!;

        private IDisposable? current_view_model_subscription;

        private IDisposable? current_splash_screen_view_model_subscription;

        private List<MessageInfo> messages = new();

        [ObservableProperty]
        private DialogViewModel currentDialogViewModel = default!;

        private Queue<MessageInfo> message_queue = new Queue<MessageInfo>();

        private Queue<DialogViewModel> dialog_queue = new Queue<DialogViewModel>();

        public NotificationLightManager()
        {
        }

        public void AddDialogViewModel(DialogViewModel dialog_view_model) 
        {
            // A dialog replaces the splash screen instead of waiting behind it.
            if (CurrentDialogViewModel is null || CurrentDialogViewModel is SplashScreenViewModel)
            {
                SetNextViewModel(dialog_view_model);
            }
            else 
            {
                dialog_queue.Enqueue(dialog_view_model);
            }
        }

        private void AddSplashScreenViewModel()
        {
            // The splash screen is only shown when no dialog is current.
            if (CurrentDialogViewModel is null)
            {
                current_splash_screen_view_model_subscription?.Dispose();
                current_splash_screen_view_model_subscription = null;
                current_splash_screen_view_model_subscription = splash_screen_view_model.Subscribe(nameof(splash_screen_view_model.IsDialogOpen), () =>
                {
                    if (!splash_screen_view_model.IsDialogOpen)
                    {
                        // Dropping the reference means a closed splash screen is not brought back
                        // after later dialogs close.
                        splash_screen_view_model = null!;
                        CurrentDialogViewModel = null!;
                    }
                });
                CurrentDialogViewModel = splash_screen_view_model;
            }
        }
        private void SetNextViewModel(DialogViewModel dialog_view_model)
        {
            // The splash subscription is dropped first, so closing the replaced splash screen
            // cannot clear the new current dialog.
            current_splash_screen_view_model_subscription?.Dispose();
            current_splash_screen_view_model_subscription = null;

            CurrentDialogViewModel = dialog_view_model;
            // The flag is set before the subscription below is made, so this change does not
            // trigger the close handler.
            CurrentDialogViewModel.IsDialogOpen = true;

            // The previous dialog's subscription ends here, so closing an older dialog no longer
            // moves the queue on; this also runs when called from within that same handler.
            current_view_model_subscription?.Dispose();
            current_view_model_subscription = null;
            if(CurrentDialogViewModel == null)
            {
                return;
            }
            current_view_model_subscription = CurrentDialogViewModel.Subscribe(nameof(dialog_view_model.IsDialogOpen), () =>
            {
                // Only the change to closed moves the queue on.
                if (CurrentDialogViewModel.IsDialogOpen)
                {
                    return;
                }
                if (dialog_queue.Count > 0)
                {
                    SetNextViewModel(dialog_queue.Dequeue()!);
                }
                else
                {
                    CurrentDialogViewModel = null!;
                    if (splash_screen_view_model is not null) 
                    {
                        AddSplashScreenViewModel();
                    }
                }
            });
        }
    }
}
