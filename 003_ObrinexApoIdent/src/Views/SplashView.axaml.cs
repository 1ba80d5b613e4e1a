/*
 * Code-behind for a window that loads its XAML, then keeps a reference to the element named
 * SplashImage.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace Obrinex.ApoIdent.Views;

public class SplashView : Window
{
    internal Image SplashImage;

    public SplashView()
    {
        InitializeComponent();
    }

    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);

        SplashImage = this.FindControl<Image>("SplashImage");
    }
}
