/*
 * Avalonia user control code-behind that only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views;

public partial class ConfirmDialogView : UserControl
{
    public ConfirmDialogView()
    {
        // Builds the markup's controls; without it the view stays empty.
        InitializeComponent();
    }
}
