/*
 * Shows an error dialog whose title and message come from the update's dialog arguments, and whose
 * help command raises a handler supplied in those same arguments.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class ErrorWithHelpViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string title;

        private readonly EventHandler help_handler;
        private readonly object help_handler_object;
        private readonly EventArgs help_handler_event_args;

        public ErrorWithHelpViewModel(AppControl control, UpdateArgs args) : base(control)
        {
            Message = args.DialogArgs.Message;
            Title = args.DialogArgs.Title;
            this.help_handler = args.DialogArgs.EventHandler;
            this.help_handler_object = args.DialogArgs.EventHandlerObject;
            this.help_handler_event_args = args.DialogArgs.EventHandlerEventArgs;

            IsDialogOpen = true;
        }

        [RelayCommand]
        private void ShowHelp()
        {
            try
            {
                // A null handler makes the command do nothing. A null sender falls back to this
                // view model and null args fall back to EventArgs.Empty. Any exception from the
                // handler is only written to the console.
                this.help_handler?.Invoke(this.help_handler_object ?? this, this.help_handler_event_args ?? EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
