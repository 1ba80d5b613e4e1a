/*
 * Tests the start settings program in two ways: as a process whose window is found and closed by
 * title through xdotool, checking what the console part prints afterwards, and by building its
 * view model directly and running the queued UI jobs.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Avalonia.Threading;
using Obrinex.ApoIdentStartSettings.Avalonia.ViewModels;

namespace SoftwareUpgrader.Tests
{
	/// <summary>StartSettings (004); the window test needs a display (xvfb-run) and xdotool.</summary>
	public class StartSettingsTests
	{
		const string TITLE = "Apo-Ident Start Settings";

		[Fact]
		public void Window_OpensAndAfterClosingTheConsolePartStopsAtTheAdministratorCheck ()
		{
			using var run = new ProgramRun ("Obrinex.ApoIdentStartSettings.dll");

			string window = null;
			// Polls every 100 ms for up to 600 tries, about a minute, and stops early if the
			// process ends; search prints matching window ids one per line.
			for (int i = 0; i < 600 && string.IsNullOrEmpty (window) && !run.Process.HasExited; i++) {
				Thread.Sleep (100);
				window = Xdotool ("search", "--pid", run.Process.Id.ToString (), "--name", TITLE);
			}
			Assert.False (string.IsNullOrEmpty (window), "No window: " + run.Output);
			// a close sent while the window is still being mapped can get lost: send it again
			for (int i = 0; i < 30 && !run.Process.HasExited; i++) {
				// Only the first id is closed; each try waits up to 2 s for the exit.
				Xdotool ("windowclose", window.Split ('\n') [0]);
				run.Process.WaitForExit (2000);
			}

			Assert.Equal (0, run.WaitForExit ());
			// On Linux the administrator check throws, and its exception text with the method name
			// is expected in the output while the exit code stays 0.
			Assert.Contains ("System.PlatformNotSupportedException", run.Output);
			Assert.Contains ("RegistryService.CheckAdminRights", run.Output);
		}

		[Fact]
		public void AccountList_WithoutWmiHoldsTheCurrentUserSelected ()
		{
			var model = new MainViewModel ();
			// Runs the jobs queued on the UI dispatcher so that work the model queued there is
			// done before the asserts.
			Dispatcher.UIThread.RunJobs ();

			Assert.Equal (new [] { "Current user" }, model.Accounts);
			Assert.Equal (0, model.SelectedAccountIndex);
			Assert.True (model.IsUiEnabled);
		}

		static string Xdotool (params string [] args)
		{
			var info = new ProcessStartInfo ("xdotool") { RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (string arg in args)
				info.ArgumentList.Add (arg);
			using Process process = Process.Start (info);
			string output = process.StandardOutput.ReadToEnd ().Trim ();
			process.WaitForExit ();
			return output;
		}
	}
}
