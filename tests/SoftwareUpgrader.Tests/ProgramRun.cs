/*
 * Starts a built program of the suite under dotnet as its own process with a fresh cache
 * directory, and gathers its standard output and error into one text. The constructor starts the
 * process; callers then use WaitForExit, Output and CacheDir, and Dispose stops a process still
 * running and deletes the cache directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace SoftwareUpgrader.Tests
{
	/// <summary>Runs a program of the suite, built beside the tests, as its own process.</summary>
	sealed class ProgramRun : IDisposable
	{
		public ProgramRun (string dll, params string [] args)
		{
			CacheDir = Directory.CreateTempSubdirectory ("upgrader-tests-").FullName;

			var info = new ProcessStartInfo ("dotnet") {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			info.ArgumentList.Add (Path.Combine (AppContext.BaseDirectory, dll));
			foreach (string arg in args)
				info.ArgumentList.Add (arg);
			// The program's cache goes into the fresh directory, where the tests look for its log;
			// the two upgrade variables are dropped so the caller's environment cannot change the
			// run.
			info.Environment ["XDG_CACHE_HOME"] = CacheDir;
			info.Environment.Remove ("APOIDENT_SOFTWARE_UPGRADE_DELAY");
			info.Environment.Remove ("APOIDENT_SOFTWARE_UPGRADE_TEST_LINKS");

			Process = Process.Start (info);
			// Both handlers lock the same builder because they run on other threads.
			Process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine (e.Data); };
			Process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine (e.Data); };
			Process.BeginOutputReadLine ();
			Process.BeginErrorReadLine ();
		}

		public Process Process { get; }

		public string CacheDir { get; }

		readonly StringBuilder output = new StringBuilder ();

		/// <summary>Waits for the end (at most a minute) and returns the exit code.</summary>
		public int WaitForExit ()
		{
			if (!Process.WaitForExit (60000)) {
				Process.Kill (true);
				throw new TimeoutException ("The program did not end: " + Output);
			}
			// Without a timeout this call also waits for the output handlers to finish, so Output
			// is complete once it returns.
			Process.WaitForExit ();
			return Process.ExitCode;
		}

		public string Output {
			get {
				lock (output)
					return output.ToString ();
			}
		}

		public void Dispose ()
		{
			if (!Process.HasExited)
				Process.Kill (true);
			Process.Dispose ();
			Directory.Delete (CacheDir, true);
		}
	}
}
