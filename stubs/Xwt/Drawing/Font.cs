// Stand-in for Xwt.Drawing.Font (the Xwt toolkit is not served): a Pango font description
// ("family [style] size", size in points).
namespace Xwt.Drawing
{
	public sealed class Font
	{
		internal Pango.FontDescription Description { get; }

		Font (Pango.FontDescription description)
		{
			Description = description;
		}

		/// <summary>
		/// A name without a size gets 10 points.
		/// </summary>
		public static Font FromName (string name)
		{
			var description = Pango.FontDescription.FromString (name ?? string.Empty);
			if (description.Size <= 0)
				description.Size = (int) (10 * Pango.Scale.PangoScale);
			return new Font (description);
		}

		/// <summary>
		/// Size in points.
		/// </summary>
		public double Size => Description.Size / Pango.Scale.PangoScale;

		public Font WithSize (double size)
		{
			var description = Description.Copy ();
			description.Size = (int) (size * Pango.Scale.PangoScale);
			return new Font (description);
		}
	}
}
