/*
 * Starts the Avalonia desktop app and, once its lifetime ends, runs a console prompt. The prompt
 * lists enabled Windows accounts and stores the chosen one as the global execution profile through
 * RegistryService. Any exception outside the prompt loop is printed and ends Main.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Obrinex.ApoIdentStartSettings.Avalonia;
using Obrinex.Common.I18n;
using System;

namespace Obrinex.ApoIdentStartSettings.Avalonia;

class Program
{
    public static void Main(string[] args)
    {
        try
        {
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        I18NCreator.Init("Obrinex", false);

        // Construction throws without administrator rights, and the outer catch prints that.
        var sc = new Services.RegistryService();
        
            var lll = sc.GetAllUsers();
            int i = 0;
            foreach (var ll in lll)
            {
                ++i;
                Console.WriteLine($"({i}) {ll}");
            }


            while (true)
            {
                try
                {
                    Console.Write("Plesa select a number: ");
                    int input_int = Int32.Parse(Console.ReadLine().Trim());
                    // Choice 1 maps to index 0, the Deactivated entry. Non-numbers and
                    // out-of-range choices throw, are printed, and the prompt repeats.
                    var selReg = lll[input_int - 1];
                    sc.SetGlobalConfig(selReg);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Console.WriteLine("Repeat input.");
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
