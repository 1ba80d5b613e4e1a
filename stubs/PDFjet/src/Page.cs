// Stand-in for PDFjet.NET's Page: a page of the given size (width, height in points) whose
// coordinates start at the top left with y growing downwards, drawn with a PDFsharp XGraphics.
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PDFjet.NET
{
	public class Page
	{
		readonly PdfPage page;
		XGraphics graphics;

		public Page (PDF pdf, float[] page_size)
		{
			page = pdf.Document.AddPage ();
			page.Width = XUnit.FromPoint (page_size [0]);
			page.Height = XUnit.FromPoint (page_size [1]);
			pdf.Pages.Add (this);
		}

		// Made on the first drawing, so that a page left blank gets no (empty) content stream.
		internal XGraphics Graphics => graphics ??= XGraphics.FromPdfPage (page);

		internal void Close ()
		{
			graphics?.Dispose ();
			graphics = null;
		}

		/// <summary>PDFjet colours are 0xRRGGBB integers.</summary>
		internal static XColor ToColor (int rgb)
		{
			return XColor.FromArgb ((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff);
		}
	}
}
