using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Obrinex.Common.LogWriter
{
	/// <summary>
	/// A text writer that appends everything written to it to a log file and echoes it to the
	/// console it replaces. A log file grown past one megabyte is moved aside on creation, keeping
	/// <c>number_of_old_files</c> older files (name.1, name.2, ...).
	/// </summary>
	public class LogWriter : TextWriter
	{
		const long MAX_FILE_SIZE = 1024 * 1024;

		readonly TextWriter console;
		readonly StreamWriter file;
		readonly int number_of_old_files;

		public LogWriter (string file_name, int number_of_old_files)
		{
			FileName = file_name;
			this.number_of_old_files = number_of_old_files;
			console = Console.Out;
			Rotate ();
			file = new StreamWriter (new FileStream (file_name, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
			Current = this;
		}

		/// <summary>The writer created last.</summary>
		public static LogWriter Current { get; private set; }

		public string FileName { get; }

		public override Encoding Encoding => Encoding.UTF8;

		/// <summary>
		/// Writes a time-stamped entry to the current log writer, or to the console where none
		/// exists.
		/// </summary>
		public static void AddEntry (LogType type, string message)
		{
			string line = string.Format ("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, type, message);
			if (Current != null)
				Current.WriteLine (line);
			else
				Console.WriteLine (line);
		}

		public override void Write (char value)
		{
			lock (file) {
				file.Write (value);
				console.Write (value);
			}
		}

		public override void Write (string value)
		{
			lock (file) {
				file.Write (value);
				console.Write (value);
			}
		}

		/// <summary>
		/// Packs the log file and, with <paramref name="include_old_files"/>, its older files into
		/// the zip file <paramref name="zip_file"/>.
		/// </summary>
		public void CompressLogFiles (string zip_file, bool include_old_files)
		{
			if (File.Exists (zip_file))
				File.Delete (zip_file);
			lock (file) {
				using ZipArchive archive = ZipFile.Open (zip_file, ZipArchiveMode.Create);
				for (int i = 0; i <= (include_old_files ? number_of_old_files : 0); i++) {
					string name = i == 0 ? FileName : FileName + "." + i;
					if (!File.Exists (name))
						continue;
					using Stream source = new FileStream (name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
					using Stream target = archive.CreateEntry (Path.GetFileName (name)).Open ();
					source.CopyTo (target);
				}
			}
		}

		void Rotate ()
		{
			if (!File.Exists (FileName) || new FileInfo (FileName).Length < MAX_FILE_SIZE)
				return;
			for (int i = number_of_old_files; i > 0; i--) {
				string source = i == 1 ? FileName : FileName + "." + (i - 1);
				if (File.Exists (source))
					File.Move (source, FileName + "." + i, true);
			}
			if (File.Exists (FileName))
				File.Delete (FileName);
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing) {
				if (Current == this)
					Current = null;
				file.Dispose ();
			}
			base.Dispose (disposing);
		}
	}
}
