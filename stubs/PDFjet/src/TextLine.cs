// Stand-in for PDFjet.NET's TextLine: one line of text whose position is the left end of its
// baseline, optionally turned counterclockwise by a number of degrees around that point.
using PdfSharp.Drawing;

namespace PDFjet.NET
{
	public class TextLine
	{
		readonly Font font;
		readonly string text;
		int color;
		double x, y;
		int degrees;

		public TextLine (Font font, string text)
		{
			this.font = font;
			this.text = text;
		}

		public void SetColor (int color) => this.color = color;

		public void SetPosition (double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public void SetTextDirection (int degrees) => this.degrees = degrees;

		public void DrawOn (Page page)
		{
			if (string.IsNullOrEmpty (text))
				return;
			XGraphics gfx = page.Graphics;
			XGraphicsState state = gfx.Save ();
			if (degrees != 0)
				gfx.RotateAtTransform (-degrees, new XPoint (x, y));
			gfx.DrawString (text, font.XFont, new XSolidBrush (Page.ToColor (color)), x, y, XStringFormats.BaseLineLeft);
			gfx.Restore (state);
		}
	}
}
