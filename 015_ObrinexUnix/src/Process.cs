using System;
using System.Diagnostics;

namespace Obrinex.Unix
{
	/// <summary>
	/// Starts the desktop's handler for a URI or file (xdg-open on Linux, the shell elsewhere).
	/// </summary>
	public static class Process
	{
		public static void OpenUri (Uri uri)
		{
			OpenUri (uri.IsFile ? uri.LocalPath : uri.ToString ());
		}

		public static void OpenUri (string uri)
		{
			ProcessStartInfo info = OperatingSystem.IsWindows ()
				? new ProcessStartInfo (uri) { UseShellExecute = true }
				: new ProcessStartInfo ("xdg-open", uri) { UseShellExecute = false };
			System.Diagnostics.Process.Start (info);
		}
	}
}
