/*
 * Carries the title and message of an advisory dialog, set through the generated properties so
 * that change notifications fire.
 */
using Obrinex.ApoIdentCore;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class CustomerAdviceViewModel : DialogViewModel
    {
        public CustomerAdviceViewModel(AppControl control, string title, string message)
            : base(control)
        {
            // The passed title always replaces the localized default declared below.
            Title = title;
            Message = message;
        }

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _message;

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _title = Catalog.GetString("Important Advice");
    }
}
