using System;
using System.IO;
using System.Linq;
using System.Threading;
using Obrinex.PdfLib;
using Obrinex.PdfPrint;

namespace Pdf.Tests
{
	/// <summary>
	/// Needs CUPS running with the cups-pdf queue "PDF" (tests/Pdf.Tests/start-cups.sh, as root).
	/// </summary>
	public class PdfPrintTests
	{
		[Fact]
		public void Print_OnLinux_HandsTheGtklpOptionsToLpr_AndTheQueuePrintsThePdf ()
		{
			// gtklp stand-in first on PATH: prints the chosen options the way `gtklp -l` does when
			// its dialog is closed with "Print" (one line, no line end), here for the cups-pdf queue.
			string bin = Directory.CreateTempSubdirectory ().FullName;
			File.WriteAllText (Path.Combine (bin, "gtklp"), "#!/bin/sh\nprintf ' -o PageSize=A4 -o number-up=1 -o copies=1 -o collate=false -PPDF'\n");
			File.SetUnixFileMode (Path.Combine (bin, "gtklp"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			Environment.SetEnvironmentVariable ("PATH", bin + ":" + Environment.GetEnvironmentVariable ("PATH"));

			string id = Path.GetRandomFileName ().Replace (".", string.Empty);
			// A name with a space: the document reaches lpr quoted, as one argument.
			string document = Path.Combine (bin, $"print test {id}.pdf");
			var layout = new Layout (PdfPageSizes.A4_PORTRAIT, document);
			layout.AddParagraph ("Printed through gtklp and lpr " + id);
			layout.Save ();

			PdfPrinting.Print (document);

			// cups-pdf writes the printout into ~/PDF of the printing user, named after the job.
			string home = PdfTools.Run ("getent", "passwd " + Environment.UserName).Split (':') [5];
			string output_directory = Path.Combine (home, "PDF");
			string printout = null;
			for (int i = 0; i < 300 && printout == null; i++) {
				Thread.Sleep (100);
				if (Directory.Exists (output_directory))
					printout = Directory.GetFiles (output_directory, $"*{id}*.pdf").FirstOrDefault ();
			}
			Assert.True (printout != null, $"no printout in {output_directory}; is CUPS running (tests/Pdf.Tests/start-cups.sh)?");
			// The job leaves the queue once cups-pdf has finished writing.
			for (int i = 0; i < 100 && PdfTools.Run ("lpstat", "-o PDF") != string.Empty; i++)
				Thread.Sleep (100);
			// cups-pdf turns the fonts into unnamed glyphs (no text to read back), so the printout
			// is checked by its page and where its ink lies: on the text line only.
			Assert.Matches (@"Pages:\s+1\n(.*\n)*Page size:\s+595 x 842 pts", PdfTools.Run ("pdfinfo", $"\"{printout}\""));
			var (width, rgb) = PdfTools.RenderFirstPage (printout, quiet: true);
			var ink_rows = Enumerable.Range (0, rgb.Length / 3).Where (i => rgb [i * 3] < 128).Select (i => i / width).Distinct ().ToList ();
			Assert.NotEmpty (ink_rows);
			Assert.InRange (ink_rows.Min (), 40, 60);
			Assert.InRange (ink_rows.Max (), 40, 60);
			File.Delete (printout);
			Directory.Delete (bin, true);
		}
	}
}
