/*
 * Wraps a GdkPixbuf image that is loaded from a file or a stream, or taken as an existing pixbuf.
 * It reports the image's size and saves it in a named format.
 */
using System;
using System.IO;

namespace Obrinex.Common
{
	/// <summary>
	/// A raster image, held as a Gdk.Pixbuf.
	/// </summary>
	public partial class Bitmap : IDisposable
	{
		Gdk.Pixbuf pixbuf;

		public Bitmap (string file_name)
		{
			// The native setup runs before any Pixbuf is made; the constructor that wraps a pixbuf
			// skips it, because that pixbuf already exists.
			Backend.InitNativeLibraries ();
			pixbuf = new Gdk.Pixbuf (file_name);
		}

		public Bitmap (Stream stream)
		{
			Backend.InitNativeLibraries ();
			pixbuf = new Gdk.Pixbuf (stream);
		}

		public Bitmap (Gdk.Pixbuf pixbuf)
		{
			this.pixbuf = pixbuf;
		}

		public int Width => pixbuf.Width;

		public int Height => pixbuf.Height;

		public void Save (string file_name, ImageFileType type)
		{
			// The empty key and value arrays save the image with no format options.
			pixbuf.Savev (file_name, TypeName (type), new string [0], new string [0]);
		}

		public void Save (Stream stream, ImageFileType type)
		{
			stream.Write (pixbuf.SaveToBuffer (TypeName (type)));
		}

		/// <summary>
		/// The format name is the enum member in lower case, so PNG gives "png".
		/// </summary>
		static string TypeName (ImageFileType type) => type.ToString ().ToLowerInvariant ();

		public void Dispose ()
		{
			// The null check lets Dispose run twice, since the second call finds pixbuf null.
			pixbuf?.Dispose ();
			pixbuf = null;
		}
	}
}
