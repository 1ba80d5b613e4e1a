/*
 * Code-behind for a user control whose layout comes from XAML.
 */
namespace Obrinex.ApoIdent.Views
{
    public partial class CustomerAdviceView : Avalonia.Controls.UserControl
    {
        public CustomerAdviceView()
        {
            // Loads the paired XAML markup into this control.
            InitializeComponent(true);
        }
    }
}
