/*
 * Avalonia user control that builds its declared content in its constructor.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views;

public partial class AboutDialogView : UserControl
{
    public AboutDialogView()
    {
        InitializeComponent(true);
    }
}
