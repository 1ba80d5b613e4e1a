/*
 * Parses a font description string with Pango into a family, a point size and one style word, and
 * builds such a string again for Xwt.
 */
namespace Obrinex.Common
{
	/// <summary>
	/// A font given as "family [style] size" (size in points), parsed by Pango.
	/// </summary>
	public class Font
	{
		public string Family { get; private set; }

		public double Size { get; private set; }

		public FontStyle Style { get; private set; }

		public static Font FromName (string name)
		{
			Backend.InitNativeLibraries ();
			var description = Pango.FontDescription.FromString (name);
			var style = FontStyle.NORMAL;
			// Bold wins over italic, so a bold italic font becomes BOLD; any other slant, oblique
			// included, becomes ITALIC.
			if (description.Weight >= Pango.Weight.Bold)
				style = FontStyle.BOLD;
			else if (description.Style != Pango.Style.Normal)
				style = FontStyle.ITALIC;
			// Pango keeps sizes in scaled units, so dividing by PangoScale gives points; for
			// example 12288 / 1024 = 12.
			return new Font {
				Family = description.Family,
				Size = description.Size / Pango.Scale.PangoScale,
				Style = style,
			};
		}

		public Xwt.Drawing.Font ToXwtFont ()
		{
			// The invariant culture keeps a decimal point, so a size of 10.5 stays "10.5" in every
			// locale.
			return Xwt.Drawing.Font.FromName (Family + " " + Style + " " + Size.ToString (System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
