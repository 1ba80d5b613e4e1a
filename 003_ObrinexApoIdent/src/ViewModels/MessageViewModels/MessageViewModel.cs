/*
 * Holds the title and message of a plain information dialog, taken either from an update's dialog
 * arguments or from strings passed in directly; both constructors mark the dialog open at once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class MessageViewModel : DialogViewModel
    {
        [ObservableProperty]
        private string message;

        [ObservableProperty]
        private string title;

        public MessageViewModel(AppControl control, UpdateArgs args) : base(control)
        {
            Message = args.DialogArgs.Message;
            Title = args.DialogArgs.Title;
            IsDialogOpen = true;
        }

        public MessageViewModel(AppControl control, string title, string message) : base(control)
        {
            Message = message;
            Title = title;
            IsDialogOpen = true;
        }
    }
}
