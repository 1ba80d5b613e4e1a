// Stand-in for PDFjet.NET's Image and ImageType: a picture read from a stream, one point per
// pixel, placed by its top left corner and scaled by a factor, drawn with PDFsharp.
using System.IO;
using PdfSharp.Drawing;

namespace PDFjet.NET
{
	public enum ImageType
	{
		PNG,
	}

	public class Image
	{
		readonly XImage image;
		double x, y;
		double scale = 1;

		public Image (PDF pdf, Stream stream, ImageType type)
		{
			var copy = new MemoryStream ();
			stream.CopyTo (copy);
			copy.Position = 0;
			image = XImage.FromStream (copy);
		}

		public void SetPosition (double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		public void ScaleBy (double factor) => scale = factor;

		public void DrawOn (Page page)
		{
			page.Graphics.DrawImage (image, x, y, image.PixelWidth * scale, image.PixelHeight * scale);
		}
	}
}
