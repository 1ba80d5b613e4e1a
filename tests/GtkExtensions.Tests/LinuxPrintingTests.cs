using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.GtkExtensions.Printing;

namespace GtkExtensions.Tests
{
	/// <summary>
	/// Needs the CUPS scheduler with the cups-pdf queue "PDF" (tests/Pdf.Tests/start-cups.sh);
	/// cups-pdf writes the page to ~/PDF. The script sets the queue to turn the PDF from Gtk into
	/// PostScript with poppler's pdftops, which keeps the text (Ghostscript's ps2write, the
	/// default, turns it into outlines that pdftotext cannot read).
	/// </summary>
	public class LinuxPrintingTests
	{
		[Fact]
		public void DrawingPrintedToCupsPdfQueueArrivesAsPdf()
		{
			Gui.Init();
			string job = "GtkExtensionsTest" + Environment.ProcessId;
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
			GraphicsRectangle printed_area = null;

			// a label of 100 x 50 mm like LabelPrinter gives it
			var printing = new LinuxPrinting("PDF", job, new GraphicsSize(100, 50), new GraphicsPoint(0, 0), 0, (area, translator) =>
			{
				printed_area = area;
				var group = new GraphicsGroup();
				group.Children.Add(new GraphicsShapeRectangle(10, 10, 100, 20) { Pen = new GraphicsPen(GraphicsColors.Black) });
				group.Children.Add(new GraphicsText { Text = "Printed by LinuxPrinting", Position = new GraphicsPoint(20, 40) });
				return group;
			});
			printing.PrintData();

			// the drawing area is the page in points: 100 mm = 283.5 pt
			Assert.Equal(283.46, printed_area.Width, 1);
			Assert.Equal(141.73, printed_area.Height, 1);

			string pdf = null;
			for (int i = 0; i < 150 && pdf == null; i++)
			{
				Thread.Sleep(200);
				pdf = Directory.Exists(folder) ? Directory.GetFiles(folder, job + "*.pdf").FirstOrDefault() : null;
			}
			Assert.True(pdf != null, $"no {job}*.pdf in {folder}");
			Thread.Sleep(500); // cups-pdf may still be writing
			try
			{
				var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true });
				string text = pdftotext.StandardOutput.ReadToEnd();
				pdftotext.WaitForExit();
				Assert.Contains("Printed by LinuxPrinting", text);
			}
			finally
			{
				File.Delete(pdf);
			}
		}
	}
}
