namespace Obrinex.Common
{
	/// <summary>
	/// Conversions between Bitmap and the Xwt drawing types the plots render into.
	/// </summary>
	public partial class Bitmap
	{
		public static Bitmap FromXwtBitmap (Xwt.Drawing.BitmapImage image)
		{
			var backend = (Xwt.GtkBackend.GtkImage) Xwt.Toolkit.GetBackend (image);
			return new Bitmap (backend.ToPixbuf (image.Width, image.Height));
		}

		public Gdk.Pixbuf ToPixbuf ()
		{
			return pixbuf;
		}
	}
}
