using System.IO;
using System.Linq;

namespace Obrinex.Common.IO
{
	public static class FileIOHelper
	{
		/// <summary>
		/// Replaces every character that is not allowed in a file name (on Windows or here) by '_'.
		/// </summary>
		public static string ConvertToValidFilename (this string name)
		{
			char [] invalid = Path.GetInvalidFileNameChars ().Concat ("<>:\"/\\|?*").ToArray ();
			return string.Concat (name.Select (c => invalid.Contains (c) || char.IsControl (c) ? '_' : c));
		}

		public static void ToFile (this byte [] data, string file_path)
		{
			File.WriteAllBytes (file_path, data);
		}

		/// <summary>Copies a directory with all its files and subdirectories.</summary>
		public static void CopyDirectory (string source_path, string destination_path)
		{
			Directory.CreateDirectory (destination_path);
			foreach (string file in Directory.GetFiles (source_path))
				File.Copy (file, Path.Combine (destination_path, Path.GetFileName (file)), true);
			foreach (string directory in Directory.GetDirectories (source_path))
				CopyDirectory (directory, Path.Combine (destination_path, Path.GetFileName (directory)));
		}
	}
}
