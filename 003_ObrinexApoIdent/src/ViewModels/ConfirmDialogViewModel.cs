/*
 * Holds the texts of a yes/no confirmation dialog. Each field gets a generated public property
 * that raises change notifications, so callers can overwrite the localized defaults after
 * construction and a bound view updates.
 */
using Obrinex.ApoIdentCore;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class ConfirmDialogViewModel : DialogViewModel
    {
        public ConfirmDialogViewModel(AppControl control)
            : base(control)
        {
        }

        /// <summary>
        /// The defaults are looked up through Catalog once per instance, when the field
        /// initializers run.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _title = Catalog.GetString("Confirm");

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _message = Catalog.GetString("Are you sure?");

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _confirmText = Catalog.GetString("Yes");

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _cancelText = Catalog.GetString("No");

        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _iconText = "\ue4e0";
    }
}
