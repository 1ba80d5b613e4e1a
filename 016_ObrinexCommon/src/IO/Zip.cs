using System;
using System.IO;
using System.IO.Compression;

namespace Obrinex.Common.IO
{
	/// <summary>
	/// Writes a zip archive file by file: <see cref="Add(string, string)"/> packs a file, or a
	/// directory with all its subdirectories, under a name in the archive; <see cref="Finish"/>
	/// closes the archive. Every file passes <see cref="AddToArchiveCondition"/> (its source path)
	/// first, where one is set, and raises <see cref="FileAdded"/> once it is packed.
	/// </summary>
	public class Zip
	{
		ZipArchive archive;

		/// <summary>
		/// Creates the archive <paramref name="zip_file"/>. An existing file is replaced with
		/// <paramref name="overwrite"/>, otherwise it is an error.
		/// </summary>
		public Zip (string zip_file, bool overwrite)
		{
			if (overwrite && File.Exists (zip_file))
				File.Delete (zip_file);
			archive = ZipFile.Open (zip_file, ZipArchiveMode.Create);
		}

		public event EventHandler FileAdded;

		/// <summary>Files for which it returns false are left out; null takes every file.</summary>
		public Predicate<string> AddToArchiveCondition { get; set; }

		public void Add (string path)
		{
			Add (path, Path.GetFileName (path));
		}

		public void Add (FileInfo file)
		{
			Add (file.FullName, file.Name);
		}

		/// <summary>
		/// Packs the file or directory <paramref name="path"/> as <paramref name="name"/>; a
		/// directory's files go below it with their relative paths.
		/// </summary>
		public void Add (string path, string name)
		{
			if (Directory.Exists (path)) {
				foreach (string file in Directory.GetFiles (path))
					Add (file, Path.Combine (name, Path.GetFileName (file)));
				foreach (string directory in Directory.GetDirectories (path))
					Add (directory, Path.Combine (name, Path.GetFileName (directory)));
				return;
			}
			if (AddToArchiveCondition != null && !AddToArchiveCondition (path))
				return;
			ZipArchiveEntry entry = archive.CreateEntry (name.Replace ('\\', '/'));
			entry.LastWriteTime = File.GetLastWriteTime (path);
			using (Stream source = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (Stream target = entry.Open ())
				source.CopyTo (target);
			FileAdded?.Invoke (this, EventArgs.Empty);
		}

		/// <summary>Writes the archive's directory and closes the file.</summary>
		public void Finish ()
		{
			archive?.Dispose ();
			archive = null;
		}

		/// <summary>Unpacks <paramref name="zip_file"/> into <paramref name="directory"/>, replacing files there.</summary>
		public static void Decompress (string zip_file, string directory)
		{
			ZipFile.ExtractToDirectory (zip_file, directory, true);
		}
	}
}
