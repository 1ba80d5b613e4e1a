using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace UpdateCertificate.Tests
{
	public class StarterTests
	{
		/// <summary>
		/// The starter initialises Gtk (needs a display: run under xvfb-run), then reads the Windows
		/// registry, which Linux lacks; its catch prints the failure and it ends normally.
		/// </summary>
		[Fact]
		public async Task StarterStopsAtRegistryOnLinux ()
		{
			string dll = Path.Combine (AppContext.BaseDirectory, "Obrinex.UpdateCertificateStarter.dll");
			var info = new ProcessStartInfo ("dotnet", $"\"{dll}\"") {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			using Process process = Process.Start (info);
			var errors = process.StandardError.ReadToEndAsync ();
			string output = process.StandardOutput.ReadToEnd ();
			string error_text = await errors;
			process.WaitForExit ();
			Assert.True (process.ExitCode == 0, error_text);
			Assert.StartsWith ("Cannot create update certificate: System.PlatformNotSupportedException: The Windows registry is only available in Windows.", output);
			Assert.Contains ("MSRegistry.Create", output);
		}
	}
}
