using System;
using System.IO;

namespace Obrinex.Unix
{
	public static class FileIO
	{
		/// <summary>
		/// The user's cache directory: $XDG_CACHE_HOME, else ~/.cache (the local application data
		/// folder on Windows). It is created when missing.
		/// </summary>
		public static string CacheDir {
			get {
				string dir = OperatingSystem.IsWindows ()
					? Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData)
					: Environment.GetEnvironmentVariable ("XDG_CACHE_HOME");
				if (string.IsNullOrEmpty (dir))
					dir = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), ".cache");
				Directory.CreateDirectory (dir);
				return dir;
			}
		}
	}
}
