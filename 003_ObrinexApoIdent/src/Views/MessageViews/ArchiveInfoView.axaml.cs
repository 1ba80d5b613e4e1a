/*
 * Avalonia user control whose constructor loads its layout from the matching XAML markup.
 */
namespace Obrinex.ApoIdent.Views.MessageViews {
    using Avalonia.Controls;

    public partial class ArchiveInfoView : UserControl {

        public ArchiveInfoView() {
            InitializeComponent(true);
        }
    }
}
