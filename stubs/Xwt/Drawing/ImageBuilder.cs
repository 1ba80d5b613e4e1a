// Stand-in for Xwt.Drawing.ImageBuilder (the Xwt toolkit is not served): a Cairo ARGB32 image
// surface to draw on through Context; ToBitmap copies the pixels, so drawing may go on after it.
using System;

namespace Xwt.Drawing
{
	public class ImageBuilder : IDisposable
	{
		readonly Cairo.ImageSurface surface;
		Context context;

		public ImageBuilder (double width, double height)
		{
			surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, Math.Max (1, (int) Math.Ceiling (width)),
			                                  Math.Max (1, (int) Math.Ceiling (height)));
		}

		public double Width => surface.Width;

		public double Height => surface.Height;

		public Context Context => context ??= new Context (new Cairo.Context (surface));

		public BitmapImage ToBitmap ()
		{
			return ToBitmap (ImageFormat.ARGB32);
		}

		public BitmapImage ToBitmap (ImageFormat format)
		{
			surface.Flush ();
			return new BitmapImage (surface.Data, surface.Width, surface.Height, surface.Stride);
		}

		public void Dispose ()
		{
			context?.Dispose ();
			surface.Dispose ();
		}
	}
}
