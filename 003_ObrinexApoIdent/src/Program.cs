/*
 * Starts the desktop application. Main records the arguments and starts a console stopwatch trace.
 * It then hooks handlers for unhandled and unobserved-task exceptions, and exits early when
 * another instance is detected. Next it sets the process culture from LANGUAGE, LANG or the
 * current culture, and initialises the message catalog, configuration paths and logging. Finally
 * it runs the Avalonia classic desktop lifetime, which blocks until the UI closes. Each stage
 * prints the elapsed milliseconds through EmitStartupTrace, so InitStartupTrace has to run first.
 * Unhandled exceptions reach ShowOopsMessage, which prints diagnostics, shows a platform dialog
 * where it can and, apart from a D-Bus AggregateException on Linux, ends the process with
 * FailFast.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Logging;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Legacy;
using Obrinex.ApoIdentCore.Reporting;
using Obrinex.Common;
using Obrinex.Common.I18n;
using Obrinex.Common.IO;
using Obrinex.SGS;
using Obrinex.Unix;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent
{
    sealed class Program
    {
        [SupportedOSPlatform ("windows")]
        [DllImport ("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Unicode)]
        private static extern int ShowWindowsMessageBox (nint hWnd,
                                                         string text,
                                                         string caption,
                                                         uint type);

        /// <summary>
        /// Assigned at the start of Main and kept public so the command-line arguments stay
        /// reachable after Main has handed them to Avalonia.
        /// </summary>
        public static string[]? MainArgs;

        /// <summary>
        /// Holds exceptions caught during startup, such as a failure in DeviceList.Init, instead of
        /// letting them abort startup; Main itself only adds to this list.
        /// </summary>
        public static List<Exception> EarlyStartupExceptions
            { get; } = [];

        /// <summary>
        /// Started once by InitStartupTrace, so each EmitStartupTrace line shows the time since
        /// startup began, not the time since the previous step.
        /// </summary>
        public static Stopwatch StartupStopwatch
            { get; } = new ();

        public static UserLogin? Login
            { get; set; }

        /// <summary>
        /// The single-threaded apartment is what Windows UI components such as the clipboard and
        /// native dialogs expect on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main (string[] args)
        {
            // catch unhandled exceptions

            MainArgs = args;

            // Runs before any other work so every later trace line is measured from this point.
            InitStartupTrace ();

            // The handlers are registered before any initialisation, so failures in every later
            // step reach ShowOopsMessage. The task handler fires when a faulted task whose
            // exception was never observed is finalised.
            AppDomain.CurrentDomain.UnhandledException +=
                (_, f) => ShowOopsMessage ((Exception)f.ExceptionObject);

            TaskScheduler.UnobservedTaskException +=
                (_, f) => ShowOopsMessage (f.Exception);

            // When IsRunning reports an existing instance, this process prints a note and returns
            // before any initialisation. ActivateMainWindow and the "--user-changed" option are
            // passed to it.
            if (MainInstanceManager.IsRunning (args, "--user-changed", ActivateMainWindow))
            {
                Console.WriteLine ("Instance is already running");
                return;
            }

            try
            {
                // A failure here is stored rather than thrown, so startup continues without device
                // initialisation.
                DeviceList.Init (false);
            }
            catch (Exception ex)
            {
                EarlyStartupExceptions.Add (ex);
            }

            // Runs before Catalog.Init, so CatalogLocale.SetEnvironmentLanguage and the process
            // culture already hold the chosen language when the catalog is set up.
            SetLanguage ();
            EmitStartupTrace ("'Set Language' done");

            Catalog.Init ("Obrinex", "Messages");
            EmitStartupTrace ("'Catalog Init' done");

            ApoIdentCore.Reporting.ReportData.ReportInfo.DetailPlot = new DetailsPlot (1, null);

            // The manager must exist before the old configuration is copied. Logging below also
            // depends on the ConfigurationPath it produces.
            AppControl.ConfigurationPathManager = new ConfigurationPathManager (
                Obrinex.ApoIdentCore.ApoIdentInfo.NAME, "3.0.0.0");
            AppControl.ConfigurationPathManager.CopyConfigFromOldConfig (
                "quickstep", "2.0.0.0", "QS_CONFIG_DIR");

            EmitStartupTrace ("'Configuration Path Manager Init' done");

            // The using declaration keeps logging alive until Main returns, which is after the
            // desktop lifetime ends and the pipe server stops.
            using var logging = new Logging (AppControl.ConfigurationPathManager.ConfigurationPath);

            EmitStartupTrace ("'Logging Init' done");

            var appBuilder = BuildAvaloniaApp ();

            EmitStartupTrace ("'Build Avalonia App done'");

            // Blocks until the application shuts down; only then does the pipe server stop.
            appBuilder.StartWithClassicDesktopLifetime (args);

            MainInstanceManager.StopPipeServer ();
        }

        public static void InitStartupTrace ()
        {
            // The ANSI escape sequences print the trace lines in bright yellow on terminals that
            // support them.
            Console.WriteLine ("\x1b[33;1mStart-up tracing (time tracking enabled)...\x1b[0m");
            StartupStopwatch.Start ();
        }

        public static void EmitStartupTrace (string message)
        {
            Console.WriteLine ($"\x1b[33;1m{message} ({StartupStopwatch.ElapsedMilliseconds}ms).\x1b[0m");
        }

        /// <summary>
        /// Reports an unhandled exception to the user and terminates the application.
        /// </summary>
        private static void ShowOopsMessage (Exception ex)
        {
            // The report collects OS, runtime, assembly version, informational version and the
            // exception's ToString, which includes its stack trace and inner exceptions.
            var sb = new StringBuilder ();
            sb.AppendFormat ("Operating system: {0} {1}\n",
                RuntimeInformation.OSDescription,
                RuntimeInformation.OSArchitecture);
            sb.AppendFormat ("Runtime Version: {0} {1}\n",
                RuntimeInformation.FrameworkDescription,
                RuntimeInformation.RuntimeIdentifier);

            var version = Assembly.GetExecutingAssembly ().GetName ().Version;
            sb.AppendFormat ("Software version: {0}\n", version?.ToString () ?? "unknown");

            // The informational version is shown as the build date, and a missing attribute prints
            // "unknown".
            var buildTimestamp = Assembly.GetExecutingAssembly ().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

            sb.AppendFormat ("Build date: {0}", buildTimestamp ?? "unknown");
            sb.Append (Environment.NewLine);
            sb.Append (Catalog.GetString ("\nFatal exception. Please report this message:\n"));

            sb.Append (ex.ToString ());
            var msg = sb.ToString ();

            // The report goes to the console first, so it is kept even when no dialog can be
            // shown.
            Console.WriteLine ("Caught unhandled exception:");
            Console.WriteLine (msg);

            if (OperatingSystem.IsWindows ())
            {
                // The instance manager is shut down before the message box, because the modal box
                // blocks this thread until it is dismissed.
                MainInstanceManager.ForceShutdown ();

                var sbk = new StringBuilder ();
                sbk.AppendLine (Catalog.GetString (
                    "Oops! I am very sorry, an irrecoverable error occurred while executing this application. This is probably caused by " +
                    "a programming error.\n\n" +
                    "Please help to improve the quality of NextStep Apo-Ident by reporting the following error message and the circumstances " +
                    "of its occurrence to our service team at\ninfo@service.example"));

                sbk.AppendLine ();

                sbk.Append (msg);

                // 0x00000000: OK button only

                ShowWindowsMessageBox (0, sbk.ToString (), Catalog.GetString ("Oops!"), 0x00000000u);
            }
            else if (OperatingSystem.IsLinux ())
            {
                // exception thrown by D-Bus communication => probably not C# fault
                if (ex is AggregateException ae && ae.InnerException is Tmds.DBus.Protocol.DBusException)
                    return;

                // try to block UI, we either use a dialog or shut down (dialog may initiate shutdown)

                TryBlockUI ();

                // zenity is used only if it exists at this fixed path. It shows only a short
                // notice pointing to the logfile, not the report. WaitForExit keeps the process
                // alive until the dialog is closed.
                var zenity = Path.Combine ("/", "usr", "bin", "zenity");
                if (Path.Exists (zenity))
                {
                    System.Diagnostics.Process.Start (zenity, [
                        "--error",
                        "--text=An irrecoverable error occurred. Please check the logfile.",
                        "--title=" + Catalog.GetString ("Oops!"),
                        ]).WaitForExit ();
                }
            }

            MainInstanceManager.StopPipeServer ();

            // FailFast ends the process at once, without running finally blocks or finalizers, and
            // passes the exception to the runtime's error reporting.
            Environment.FailFast ("Terminating due to undefined behavior...", ex);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Set NET language culture.
        /// <para>The culture is set by querying the 'LANGUAGE' and 'LANG' environment variables, falling back to the current culture.</para>
        /// </summary>
        private static void SetLanguage ()
        {
            Console.WriteLine ("LANGUAGE SETTINGS");

            // Only the first non-empty variable is used. For example, LANG=de_DE.UTF-8 reaches
            // SetLanguageEnvironment unchanged and is cut to "de" there.
            var lang = Environment.GetEnvironmentVariable ("LANGUAGE");
            if (!string.IsNullOrEmpty (lang))
            {
                Console.WriteLine ("Setting language using environment variable LANGUAGE.");
                SetLanguageEnvironment (lang);
                return;
            }

            lang = Environment.GetEnvironmentVariable ("LANG");
            if (!string.IsNullOrEmpty (lang))
            {
                Console.WriteLine ("Setting language using environment variable LANG.");
                SetLanguageEnvironment (lang);
                return;
            }

            Console.WriteLine ("Setting language with CultureInfo.CurrentCulture.");
            // Only German and Portuguese are mapped here; every other two-letter name falls back
            // to English.
            switch (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToLower ())
            {
                case "de": SetLanguageEnvironment ("de"); break;
                case "pt": SetLanguageEnvironment ("pt"); break;

                default: SetLanguageEnvironment ("en"); break;
            }
        }

        private static void SetLanguageEnvironment (string language)
        {
            // SetLanguage passes only non-empty values, so this check applies to other callers.
            if (language.Length == 0)
                throw new ArgumentException ("Unexpected language string: " + language);

            // Only the first two characters count. "pt_BR.UTF-8" becomes "pt", and a LANGUAGE list
            // such as "de:en" becomes "de". "C.UTF-8" becomes "C.", matches no case and falls to
            // English, while a lone "C" selects the invariant culture.
            if (language.Length > 2)
                language = language[..2];

            switch (language)
            {
                case "C":
                    System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    break;

                case "de":
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("de-DE");
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo ("de-DE");
                    break;

                case "en":
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("en-US");
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo ("en-US");
                    break;

                case "pt":
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("pt-BR");
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo ("pt-BR");
                    break;

                // Unknown codes are normalised to "en", so the variables written below name a
                // supported language.
                default:
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo ("en-US");
                    System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo ("en-US");
                    language = "en";
                    break;
            }

            Console.WriteLine ("Setting language: " + language);

            // set language environment variable

            if (OperatingSystem.IsWindows ())
                Environment.SetEnvironmentVariable ("LANG", language);

            // The reduced code (or "C") is written back, so later reads and child processes see it
            // rather than the original locale string. LANG is overwritten only on Windows.
            Environment.SetEnvironmentVariable ("LANGUAGE", language);
            CatalogLocale.SetEnvironmentLanguage (language);
        }

        /// <summary>
        /// Public, static and parameterless, the shape Avalonia's designer tooling looks for. It
        /// configures App with platform detection, the Inter font and logging to Trace.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();

        /// <summary>
        /// Posts to the UI thread because the caller may be on another thread. It does nothing if
        /// there is no classic desktop lifetime or main window yet.
        /// </summary>
        private static void ActivateMainWindow (string[] args)
        {
            Avalonia.Threading.Dispatcher.UIThread.Post (() =>
            {
                if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    desktop.MainWindow?.Activate ();
                }
            });
        }

        /// <summary>
        /// Posting returns immediately. The main window is disabled and shutdown is requested only
        /// once the UI thread processes the action, and nothing happens without a desktop lifetime
        /// or main window. Errors from posting are printed and swallowed, so the error path still
        /// goes on to the dialog and FailFast.
        /// </summary>
        private static void TryBlockUI ()
        {
            try
            {
                Console.WriteLine ("Trying to block UI...");

                var dispatcher = Avalonia.Threading.Dispatcher.UIThread;

                dispatcher.Post ((Action)(() =>
                {
                    if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
                        return;

                    if (desktop.MainWindow == null)
                        return;

                    desktop.MainWindow.IsEnabled = false;

                    Console.WriteLine ("Trying to shut down UI...");
                    desktop.TryShutdown ();
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine ("Cannot block UI: {0}", ex.Message);
            }
        }
    }
}
