// Stand-in for Xwt.GtkBackend.GtkImage (the Xwt toolkit is not served): the Gtk side of a
// BitmapImage, turning its Cairo ARGB32 pixels into a Gdk.Pixbuf.
using System;
using Xwt.Drawing;

namespace Xwt.GtkBackend
{
	public class GtkImage
	{
		readonly BitmapImage image;

		internal GtkImage (BitmapImage image)
		{
			this.image = image;
		}

		/// <summary>
		/// Cairo keeps premultiplied B,G,R,A bytes (little endian); a Pixbuf wants straight R,G,B,A.
		/// A size other than the image's scales the result.
		/// </summary>
		public Gdk.Pixbuf ToPixbuf (double width, double height)
		{
			int w = image.PixelWidth, h = image.PixelHeight, stride = image.Stride;
			byte[] src = image.Data;
			byte[] dst = new byte[w * h * 4];
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					int s = y * stride + x * 4, d = (y * w + x) * 4;
					byte a = src[s + 3];
					if (a == 0)
						continue;
					dst[d] = (byte) Math.Min (255, src[s + 2] * 255 / a);
					dst[d + 1] = (byte) Math.Min (255, src[s + 1] * 255 / a);
					dst[d + 2] = (byte) Math.Min (255, src[s] * 255 / a);
					dst[d + 3] = a;
				}
			}
			var pixbuf = new Gdk.Pixbuf (dst, Gdk.Colorspace.Rgb, true, 8, w, h, w * 4);
			int tw = (int) Math.Round (width), th = (int) Math.Round (height);
			if ((tw == w && th == h) || tw <= 0 || th <= 0)
				return pixbuf;
			var scaled = pixbuf.ScaleSimple (tw, th, Gdk.InterpType.Bilinear);
			pixbuf.Dispose ();
			return scaled;
		}
	}
}
