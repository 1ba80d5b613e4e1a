using System.IO;
using System.Linq;
using Obrinex.Common;
using Obrinex.PdfLib;

namespace Pdf.Tests
{
	public class PdfLibTests
	{
		static Bitmap BlueBitmap (int width, int height)
		{
			// Bitmap wraps a Gdk.Pixbuf, so the GTK backend is set up first.
			Backend.Init (Backend.BackendToolkitType.GTK, false);
			var pixbuf = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, false, 8, width, height);
			pixbuf.Fill (0x2060c0ff);
			return new Bitmap (pixbuf);
		}

		[Fact]
		public void Layout_WithParagraphsLongTableAndBitmap_SavesAllPages ()
		{
			string pdf = PdfTools.TempPdf ();
			var layout = new Layout (PdfPageSizes.A4_PORTRAIT, pdf);
			layout.AddTitle ("Layout test report");
			layout.SetFont (PdfFontTypes.HELVETICA, 11, PdfColors.Black);
			Assert.True (layout.AddParagraph (string.Join (" ", Enumerable.Repeat ("The first paragraph wraps over several lines of the page.", 6))));
			// Feed moves down by the last paragraph's height plus a gap of 10.
			layout.Feed (layout.ParagraphBoundingBox.Height + 10);
			Assert.True (layout.AddParagraph ("The second paragraph (with a bracket group) follows."));
			layout.Feed (layout.ParagraphBoundingBox.Height + 10);
			Assert.True (layout.AddBitmap (BlueBitmap (120, 60), new PdfPoint (0, layout.YPosition), PdfBitmapScales.X, 200));

			// The amount is i * 1.5 with one decimal: row 1 gives 1.5 mg, row 90 gives 135.0 mg.
			var rows = Enumerable.Range (1, 90).Select (i => new [] { $"Row {i}", $"Substance {i}", $"{i * 1.5:0.0} mg" });
			// Returns only the pages added after the first, so the file has 1 + extra_pages pages.
			int extra_pages = layout.CreateLongTable (new [] { "No.", "Name", "Amount" }, rows, "Measured values",
				Layout.TableHeaderType.Horizontal, layout.YPosition + 110, false);
			layout.Save ();

			Assert.True (extra_pages >= 2, $"table took {extra_pages} extra pages");
			Assert.Equal (1 + extra_pages, PdfTools.PageCount (pdf));
			string first_page = PdfTools.Text (pdf, 1);
			Assert.Contains ("Layout test report", first_page);
			Assert.Contains ("The second paragraph (with a bracket group) follows.", first_page);
			Assert.Matches (@"Row 1\s+Substance 1\s+1\.5 mg", first_page);
			Assert.Matches (@"Row 90\s+Substance 90\s+135\.0 mg", PdfTools.Text (pdf, 1 + extra_pages));
			// Every continued page repeats the table header.
			for (int page = 2; page <= 1 + extra_pages; page++)
				Assert.Matches (@"No\.\s+Name\s+Amount", PdfTools.Text (pdf, page));
			// The bitmap: 120 x 60 pixels on page 1, beside the logo of the header.
			Assert.Contains (PdfTools.Run ("pdfimages", $"-list -f 1 -l 1 \"{pdf}\"").Split ('\n'), line => line.Contains (" 120    60 "));
		}

		[Fact]
		public void AppendPdfFile_MergesBothFilesIntoTheFirst ()
		{
			string first = PdfTools.TempPdf ();
			string second = PdfTools.TempPdf ();
			var layout = new Layout (PdfPageSizes.A4_PORTRAIT, first);
			layout.AddParagraph ("First document");
			layout.Save ();
			layout = new Layout (PdfPageSizes.A4_LANDSCAPE, second);
			layout.AddParagraph ("Second document, page one");
			layout.AddNewPage ();
			layout.AddParagraph ("Second document, page two");
			layout.Save ();

			// The second file's two landscape pages go after the first file's page: 1 + 2 = 3.
			Obrinex.PdfLib.Pdf.AppendPdfFile (first, second);

			Assert.Equal (3, PdfTools.PageCount (first));
			Assert.Contains ("First document", PdfTools.Text (first, 1));
			Assert.Contains ("Second document, page one", PdfTools.Text (first, 2));
			Assert.Contains ("Second document, page two", PdfTools.Text (first, 3));
		}

		[Fact]
		public void Layout_PlacesFromTheTopLeftOfTheInnerArea_WithRgbColoursAndTextOnItsBaseline ()
		{
			string pdf = PdfTools.TempPdf ();
			var layout = new Layout (PdfPageSizes.A4_PORTRAIT, pdf);
			// Colours are packed RGB, so this rectangle is red. It lands at the left margin 70 and
			// top margin 40, and its centre pixel is (120, 65).
			Assert.True (layout.AddRectangle (new PdfRect (0, 0, 100, 50), 0xff0000));
			layout.SetFont (PdfFontTypes.HELVETICA, 20, 0x0000ff);
			layout.YPosition = 100;
			Assert.True (layout.AddParagraph ("Baseline"));
			// Outside the inner area nothing is drawn.
			Assert.False (layout.AddRectangle (new PdfRect (0, layout.InnerPageHeight - 10, 100, 50), 0x00ff00));
			layout.Save ();

			var (width, rgb) = PdfTools.RenderFirstPage (pdf);
			// Three bytes per pixel, rows top to bottom.
			byte[] Pixel (int x, int y) => rgb [((y * width + x) * 3)..((y * width + x) * 3 + 3)];
			// Margins: left 70, top 40.
			Assert.Equal (new byte [] { 255, 0, 0 }, Pixel (70 + 50, 40 + 25));
			// 40 + 55 is 5 below the rectangle's bottom edge, and x 60 is 10 left of the margin.
			Assert.Equal (new byte [] { 255, 255, 255 }, Pixel (70 + 50, 40 + 55));
			Assert.Equal (new byte [] { 255, 255, 255 }, Pixel (60, 40 + 25));
			// No green pixel anywhere: the refused rectangle left nothing.
			Assert.DoesNotContain (Enumerable.Range (0, rgb.Length / 3), i => rgb [i * 3] < 100 && rgb [i * 3 + 1] > 200 && rgb [i * 3 + 2] < 100);
			// "Baseline" has no descenders: its blue ink lies between the paragraph top (y 140)
			// and its baseline one font size lower (y 160).
			var ink_rows = Enumerable.Range (120, 60).Where (y => Enumerable.Range (70, 120).Any (x => Pixel (x, y) [2] > 150 && Pixel (x, y) [0] < 100)).ToList ();
			Assert.NotEmpty (ink_rows);
			// The paragraph top is YPosition 100 + margin 40 = 140, and the baseline is 140 + 20 =
			// 160. The ranges allow for cap height and anti-aliasing.
			Assert.InRange (ink_rows.Min (), 140, 148);
			Assert.InRange (ink_rows.Max (), 157, 160);
		}

		[Fact]
		public void MeasureString_UsesTheStandardFontMetrics ()
		{
			var layout = new Layout (PdfPageSizes.A4_PORTRAIT, PdfTools.TempPdf ());
			// Widths of the standard Helvetica, Helvetica-Bold and Courier fonts at 10 points.
			layout.SetFont (PdfFontTypes.HELVETICA, 10, PdfColors.Black);
			Assert.Equal (51.67, layout.MeasureString ("Hello World"), 0.05);
			layout.SetFont (PdfFontTypes.HELVETICA_BOLD, 10, PdfColors.Black);
			Assert.Equal (55.56, layout.MeasureString ("Hello World"), 0.05);
			layout.SetFont (PdfFontTypes.COURIER, 10, PdfColors.Black);
			// Courier is monospaced: 11 characters * 0.6 * 10 = 66.
			Assert.Equal (66.0, layout.MeasureString ("Hello World"), 0.05);
			// A paragraph wider than its width breaks into lines of size + line distance each.
			layout.SetFont (PdfFontTypes.HELVETICA, 10, PdfColors.Black);
			// At width 60 each "Hello World" (51.67) fits alone: 3 lines of 10 and 2 line
			// distances of 2, so 34.
			Assert.Equal (3 * 10 + 2 * 2, layout.MeasureParagraph ("Hello World Hello World Hello World", 60).Height);
		}
	}
}
