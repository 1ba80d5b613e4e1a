/*
 * Avalonia user control that builds its content by loading its paired XAML markup when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Obrinex.ApoIdent.Views;

public partial class GenericResultView : UserControl
{
    public GenericResultView()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
