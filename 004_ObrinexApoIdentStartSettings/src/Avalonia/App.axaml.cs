/*
 * Sets up the Avalonia application: Initialize loads the app's XAML markup, and once the framework
 * reports ready, a main window bound to a new MainViewModel is created.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentStartSettings.Avalonia.ViewModels;
using Obrinex.ApoIdentStartSettings.Avalonia.Views;
using System;

namespace Obrinex.ApoIdentStartSettings.Avalonia;

public partial class App : Application
{

    public override void Initialize()
    {
        var dir = AppContext.BaseDirectory;
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Under any other lifetime, no window is created here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainViewModel(),
            };
        }

        base.OnFrameworkInitializationCompleted();

    }
}
