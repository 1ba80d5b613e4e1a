// Stand-in for Xwt.Drawing.Color (the Xwt toolkit is not served): an RGBA colour with channels
// 0..1; names are parsed by Gdk.RGBA (CSS colour names and #rrggbb).
namespace Xwt.Drawing
{
	public struct Color
	{
		public Color (double red, double green, double blue, double alpha)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		public double Red { get; set; }
		public double Green { get; set; }
		public double Blue { get; set; }
		public double Alpha { get; set; }

		public static Color FromBytes (byte red, byte green, byte blue, byte alpha)
		{
			return new Color (red / 255.0, green / 255.0, blue / 255.0, alpha / 255.0);
		}

		/// <summary>
		/// Black for a name Gdk does not know.
		/// </summary>
		public static Color FromName (string name)
		{
			var rgba = new Gdk.RGBA ();
			if (!rgba.Parse (name))
				return new Color (0, 0, 0, 1);
			return new Color (rgba.Red, rgba.Green, rgba.Blue, rgba.Alpha);
		}
	}
}
