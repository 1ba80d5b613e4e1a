/*
 * Avalonia user control that loads its associated XAML markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Obrinex.ApoIdent.Views.MessageViews;

public class ErrorWithHelpView : UserControl
{
    public ErrorWithHelpView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading, so no markup-defined content is created.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
