using System;
using System.Diagnostics;
using System.IO;

namespace Pdf.Tests
{
	/// <summary>Reads written PDFs back through poppler-utils (pdftotext, pdfinfo, pdftoppm).</summary>
	static class PdfTools
	{
		public static string Run (string program, string arguments)
		{
			var info = new ProcessStartInfo (program, arguments) {
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			using Process process = Process.Start (info);
			var errors = process.StandardError.ReadToEndAsync ();
			string output = process.StandardOutput.ReadToEnd ();
			process.WaitForExit ();
			// poppler reports broken PDF structures on stderr.
			Assert.True (process.ExitCode == 0 && errors.Result == string.Empty, $"{program} {arguments}: {errors.Result}");
			return output;
		}

		/// <summary>Text of the PDF (or of one page) with its layout kept, columns side by side.</summary>
		public static string Text (string pdf, int page = 0)
		{
			string pages = page > 0 ? $"-f {page} -l {page} " : string.Empty;
			return Run ("pdftotext", $"-layout {pages}\"{pdf}\" -");
		}

		public static int PageCount (string pdf)
		{
			foreach (string line in Run ("pdfinfo", $"\"{pdf}\"").Split ('\n'))
				if (line.StartsWith ("Pages:"))
					return int.Parse (line.Substring (6).Trim ());
			throw new InvalidDataException ("pdfinfo gave no page count");
		}

		/// <summary>Renders the first page at 72 dpi (one pixel per point) and returns its RGB pixels.</summary>
		/// <param name="quiet">Leaves poppler's warnings unreported (for PDFs made by others).</param>
		public static (int Width, byte[] Rgb) RenderFirstPage (string pdf, bool quiet = false)
		{
			string prefix = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
			Run ("pdftoppm", $"{(quiet ? "-q " : string.Empty)}-r 72 -f 1 -l 1 -singlefile \"{pdf}\" \"{prefix}\"");
			byte[] ppm = File.ReadAllBytes (prefix + ".ppm");
			File.Delete (prefix + ".ppm");
			// Header "P6 <width> <height> 255" and one whitespace, then the pixels.
			int position = 0;
			var fields = new string [4];
			for (int i = 0; i < 4; i++) {
				while (char.IsWhiteSpace ((char)ppm [position]))
					position++;
				int start = position;
				while (!char.IsWhiteSpace ((char)ppm [position]))
					position++;
				fields [i] = System.Text.Encoding.ASCII.GetString (ppm, start, position - start);
			}
			return (int.Parse (fields [1]), ppm [(position + 1)..]);
		}

		public static string TempPdf () => Path.Combine (Path.GetTempPath (), Path.GetRandomFileName () + ".pdf");
	}
}
