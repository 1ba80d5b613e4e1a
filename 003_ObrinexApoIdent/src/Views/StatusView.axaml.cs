/*
 * Code-behind for a user control with no logic; its content comes only from XAML loaded in the
 * constructor.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace Obrinex.ApoIdent.Views;

public class StatusView : UserControl
{
    public StatusView()
    {
        InitializeComponent();
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
