// Stand-in for Xwt.Drawing.BitmapImage (the Xwt toolkit is not served): a fixed raster image held
// as Cairo ARGB32 pixel data; its Gtk backend (Toolkit.GetBackend) turns it into a Pixbuf.
using System;
using System.Runtime.InteropServices;
using Xwt.GtkBackend;

namespace Xwt.Drawing
{
	public class BitmapImage : IDisposable
	{
		internal BitmapImage (byte[] data, int width, int height, int stride)
		{
			Data = data;
			PixelWidth = width;
			PixelHeight = height;
			Stride = stride;
			Backend = new GtkImage (this);
		}

		/// <summary>
		/// Premultiplied B,G,R,A bytes (little endian), as Cairo keeps them.
		/// </summary>
		internal byte[] Data { get; }
		internal int PixelWidth { get; }
		internal int PixelHeight { get; }
		internal int Stride { get; }

		internal GtkImage Backend { get; }

		public double Width => PixelWidth;

		public double Height => PixelHeight;

		/// <summary>
		/// Lends the pixels to Cairo as a surface for the length of the call.
		/// </summary>
		internal void WithSurface (Action<Cairo.ImageSurface> action)
		{
			var pin = GCHandle.Alloc (Data, GCHandleType.Pinned);
			try {
				using (var surface = new Cairo.ImageSurface (pin.AddrOfPinnedObject (), Cairo.Format.ARGB32, PixelWidth, PixelHeight, Stride))
					action (surface);
			} finally {
				pin.Free ();
			}
		}

		public void Dispose ()
		{
			// The pixels are managed memory; there is nothing else to free.
		}
	}
}
