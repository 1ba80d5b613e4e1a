using System;
using System.IO;

namespace Obrinex.Common
{
	/// <summary>
	/// Writes a program's console output to the log file "log.txt" of the given directory as well,
	/// until disposed. The file becomes <see cref="LogWriter.LogWriter.Current"/>, whose older
	/// files (log.txt.1, ...) are kept beside it.
	/// </summary>
	public class Logging : IDisposable
	{
		const string FILE_NAME = "log.txt";

		const int NUMBER_OF_OLD_FILES = 5;

		readonly TextWriter console;
		readonly LogWriter.LogWriter writer;

		public Logging (string log_dir)
		{
			Directory.CreateDirectory (log_dir);
			console = Console.Out;
			writer = new LogWriter.LogWriter (Path.Combine (log_dir, FILE_NAME), NUMBER_OF_OLD_FILES);
			Console.SetOut (writer);
		}

		/// <summary>
		/// Gives the console back and closes the log file.
		/// </summary>
		public void Dispose ()
		{
			Console.SetOut (console);
			writer.Dispose ();
		}
	}
}
