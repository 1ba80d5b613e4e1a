/*
 * Code-behind for a user control without logic of its own; all its content comes from XAML loaded
 * at construction.
 */
using Avalonia;
using Avalonia.Controls;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;

namespace Obrinex.ApoIdent.Views;

public class SplashScreenCommonView : UserControl
{
    public SplashScreenCommonView()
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
