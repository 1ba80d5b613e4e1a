using System;
using System.Diagnostics;

namespace Obrinex.Unix
{
	/// <summary>
	/// Starts the desktop's handler for a URI or file (xdg-open on Linux, the shell elsewhere) and
	/// returns its process.
	/// </summary>
	public static class Process
	{
		public static System.Diagnostics.Process OpenUri (Uri uri)
		{
			return OpenUri (uri.IsFile ? uri.LocalPath : uri.ToString ());
		}

		public static System.Diagnostics.Process OpenUri (string uri)
		{
			ProcessStartInfo info = OperatingSystem.IsWindows ()
				? new ProcessStartInfo (uri) { UseShellExecute = true }
				: new ProcessStartInfo ("xdg-open") { ArgumentList = { uri }, UseShellExecute = false };
			return System.Diagnostics.Process.Start (info);
		}
	}
}
