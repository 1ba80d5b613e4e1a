/*
 * Runs the upgrader program as a process for help, an unknown argument and each mode, and checks
 * its exit code, its printed text and the log it writes under the cache directory set by
 * ProgramRun.
 */
using System;
using System.IO;

namespace SoftwareUpgrader.Tests
{
	/// <summary>The jobs of SoftwareUpgrader, each run as the program.</summary>
	public class UpgraderProgramTests
	{
		const string DLL = "SoftwareUpgrader.dll";

		[Fact]
		public void Help_PrintsTheDocumentedOptionsAndModes ()
		{
			using var run = new ProgramRun (DLL, "--help");

			Assert.Equal (0, run.WaitForExit ());
			foreach (string text in new [] { "Usage:", "--mode MODE", "--locale LOCALE_TYPE", "--delay DAYS",
			                                 "LookForUpgrades", "DownloadUpgrades", "InstallUpgrades",
			                                 "CheckForNewerVersion", "CopyNewerVersion", "EnglishUS" })
				Assert.Contains (text, run.Output);
			// The help must not show the install-type option or the NOT_AVAILABLE value, and
			// printing it must not create the working directory.
			Assert.DoesNotContain ("--install-type", run.Output);
			Assert.DoesNotContain ("NOT_AVAILABLE", run.Output);
			Assert.False (Directory.Exists (Path.Combine (run.CacheDir, "apo-ident-cache", ".Upgrade")));
		}

		[Fact]
		public void UnknownArgument_PrintsTheErrorThenTheHelpAndExitsWithMinusOne ()
		{
			using var run = new ProgramRun (DLL, "--unknown");

			// The program exits with -1; a Linux exit status keeps only the low 8 bits, so it is
			// seen as 255.
			Assert.Equal (255, run.WaitForExit ());
			int error = run.Output.IndexOf ("Error reading parameters: The application does not need any parameters.", StringComparison.Ordinal);
			Assert.True (error >= 0, run.Output);
			// The help must come after the error message in the output.
			Assert.True (run.Output.IndexOf ("--mode MODE", StringComparison.Ordinal) > error, run.Output);
		}

		/// <summary>
		/// Each mode makes the working directory and its log in the cache directory and runs up to
		/// its first Windows-only step: the registry, which is not there on Linux.
		/// </summary>
		[Theory]
		[InlineData ("CheckForNewerVersion", 0, "No valid installation found.", "<<MUST_UPGRADE_VERSION>>True<<MUST_UPGRADE_VERSION>>")]
		[InlineData ("CopyNewerVersion", 0, "Copy newer upgrader version...", "Copy newer upgrader version failed: System.PlatformNotSupportedException")]
		[InlineData ("LookForUpgrades", 1, "Locale type:             EnglishUS", "Unknown error: System.PlatformNotSupportedException")]
		[InlineData ("DownloadUpgrades", 1, "Locale type:             EnglishUS", "Unknown error: System.PlatformNotSupportedException")]
		[InlineData ("InstallUpgrades", 1, "Locale type:             EnglishUS", "Unknown error: System.PlatformNotSupportedException")]
		public void Mode_LogsInTheCacheDirectoryUpToTheRegistry (string mode, int exit_code, string first, string last)
		{
			using var run = new ProgramRun (DLL, "--mode", mode, "--locale", "EnglishUS");

			Assert.Equal (exit_code, run.WaitForExit ());
			// The working directory is the .Upgrade folder of apo-ident-cache inside the cache
			// directory that XDG_CACHE_HOME points to.
			string working_dir = Path.Combine (run.CacheDir, "apo-ident-cache", ".Upgrade");
			string log = File.ReadAllText (Path.Combine (working_dir, "upgrader-log.txt"));
			int first_index = log.IndexOf (first, StringComparison.Ordinal);
			Assert.True (first_index >= 0, log);
			// The last text is searched from the first one's index, so the test passes only when
			// it comes later in the log.
			Assert.True (log.IndexOf (last, first_index, StringComparison.Ordinal) > first_index, log);
			// Only the modes that end with exit code 1 are expected to log the working directory.
			if (exit_code == 1)
				Assert.Contains ("Working directory:       " + working_dir, log);
		}
	}
}
