// Stand-in for Xwt.Drawing.TextLayout (the Xwt toolkit is not served): plain text in a font,
// laid out and measured by Pango.
namespace Xwt.Drawing
{
	public class TextLayout
	{
		public Font Font { get; set; } = Font.FromName ("sans 10");

		public string Text { get; set; } = string.Empty;

		internal Pango.Layout CreateLayout (Cairo.Context cr)
		{
			var layout = Pango.CairoHelper.CreateLayout (cr);
			layout.FontDescription = Font.Description;
			layout.SetText (Text ?? string.Empty);
			return layout;
		}

		/// <summary>
		/// Size in device pixels, measured on a scratch surface.
		/// </summary>
		public Size GetSize ()
		{
			using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, 1, 1))
			using (var cr = new Cairo.Context (surface))
			using (var layout = CreateLayout (cr)) {
				layout.GetPixelSize (out int width, out int height);
				return new Size (width, height);
			}
		}
	}
}
