/*
 * Sets up the Avalonia application. Initialize loads the XAML and builds a dependency-injection
 * container, kept in the static ServiceProvider, in which services, view models and views are
 * singletons. When the framework is ready on a desktop lifetime, a UserLogin is built from the
 * program arguments plus the user-changed flag. Depending on that login, either the login view
 * becomes the main window, or a splash window shows while the main window is resolved in the
 * background and then swapped in. SetCompactMode can swap the dimension resources at any time
 * after start-up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;

using Microsoft.Extensions.DependencyInjection;

using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.Views;

namespace Obrinex.ApoIdent;

public class App : Application
{
    /// <summary>
    /// Null until Initialize builds the container; Avalonia calls Initialize before
    /// OnFrameworkInitializationCompleted, which reads it.
    /// </summary>
    public static ServiceProvider ServiceProvider = null!;

    /// <summary>
    /// Swaps the dimension provider at Application.Current level. Avalonia's root
    /// ResourceDictionary checks Application.Current.TryFindResource first, so
    /// replacing the dictionary there is the only way to flip the whole UI between
    /// Normal and Compact form factors.
    /// </summary>
    public static void SetCompactMode(bool compact)
    {
        var app = Current;

        if (app is null)
        {
            return;
        }

        var dicts = app.Resources.MergedDictionaries;

        // Any ResourceInclude whose source contains "Dimensions." matches, so either the Normal or
        // the Compact file is found; only the first such entry is removed.
        var existing = dicts.FirstOrDefault(d => d is ResourceInclude inc && inc.Source?.ToString().Contains("Dimensions.") == true);

        if (existing is not null)
        {
            dicts.Remove(existing);
        }

        var uri = compact
            ? "avares://ApoIdent/Themes/Dimensions.Compact.axaml"
            : "avares://ApoIdent/Themes/Dimensions.Normal.axaml";

        // The cast picks the base-URI constructor, and the absolute avares source is set
        // afterwards; the include is appended to the end of the merged dictionaries.
        dicts.Add(new ResourceInclude((Uri)null) { Source = new Uri(uri) });
    }

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);

        var services = new ServiceCollection();

        ConfigureServices(services);

        // Registered through a factory so the accessor receives the built provider itself.
        services.AddSingleton<IServiceProviderAccessor>(provider =>
            new ServiceProviderAccessor(provider));

        ServiceProvider = services.BuildServiceProvider();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var args_list = Program.MainArgs.ToList();

            args_list.Add(Args.UserChangedArg);

            Program.Login = new ApoIdentCore.UserLogin(args_list.ToArray());

            if (Program.Login.MustChangeUser)
            {
                var login_view = new LoginView();

                desktop.MainWindow = login_view;
            }
            else
            {
                Program.EmitStartupTrace("Creating Splash Screen...");

                var splash_screen = new SplashView();
                desktop.MainWindow = splash_screen;

                // Background priority lets the splash window render before the startup work runs
                // on the dispatcher.
                Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                {
                    await StartApplicationAsync(desktop);

                    // MainWindow is a singleton, so this returns the instance first created in
                    // StartApplicationAsync.
                    desktop.MainWindow = ServiceProvider.GetRequiredService<MainWindow>();

                    desktop.MainWindow.Show();
                    Program.EmitStartupTrace($"Main window created");

                    // Closed only after the main window is shown, so a window stays open across
                    // the switch.
                    splash_screen?.Close();
                }, Avalonia.Threading.DispatcherPriority.Background);
            }
        }

        if (Program.EarlyStartupExceptions.Count > 0)
        {
            // The first stored exception is thrown here, so
            // base.OnFrameworkInitializationCompleted is not reached when any exist.
            foreach(var e in Program.EarlyStartupExceptions)
            {
                throw e;
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    private async Task StartApplicationAsync(
        IClassicDesktopStyleApplicationLifetime desktop)
    {
        // UI does some very heavy tasks at startup. We wait two seconds in order to show the splash
        // window after all UI processes are completed.

        await Task.Run(() => Thread.Sleep(2000));

        // Resolved on the UI thread because this constructs an Avalonia window; the result is
        // discarded, since later resolution returns the same singleton.
        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    ServiceProvider.GetRequiredService<MainWindow>());
    }

    /// <summary>
    /// Removes every DataAnnotations validator from Avalonia's binding plugins; the array copy lets
    /// the list change while looping.
    /// </summary>
    private void DisableAvaloniaDataAnnotationValidation()
    {
        // Get an array of plugins to remove
        var dataValidationPluginsToRemove =
            BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

        // remove each entry found
        foreach (var plugin in dataValidationPluginsToRemove)
        {
            BindingPlugins.DataValidators.Remove(plugin);
        }
    }

    private static void ConfigureServices(IServiceCollection services)
    {
        // Each registration is a singleton: it is built on first request and then shared by every
        // consumer of the container.
        services.AddSingleton<SettingsService>();
        services.AddSingleton<ApoIdentCoreAccessService>();
        services.AddSingleton<StateMachineService>();
        services.AddSingleton<MessageProcessingService>();
        services.AddSingleton<MessagePublisher>();

        services.AddSingleton<ViewModels.MainWindowViewModel>();
        services.AddSingleton<ViewModels.PharmacyViewModel>();
        services.AddSingleton<ViewModels.MainSessionViewModel>();

        services.AddSingleton<Views.MainWindow>();
        services.AddSingleton<Views.PharmacyView>();

        services.AddSingleton<ActionManagement>();
    }
}
