namespace Obrinex.Common
{
	/// <summary>
	/// A drawing target (a Cairo context) that plots and other drawings render into.
	/// </summary>
	public class DrawingContext
	{
		readonly Cairo.Context cairo_context;

		public DrawingContext (Cairo.Context cairo_context)
		{
			this.cairo_context = cairo_context;
		}

		public Xwt.Drawing.Context ToXwtContext ()
		{
			return new Xwt.Drawing.Context (cairo_context);
		}

		/// <summary>
		/// Dash pattern (on, off lengths) for a style, scaled by the line width so thick dashed
		/// lines keep their look; empty for a solid line.
		/// </summary>
		public static double[] GetDashing (LineStyle style, double line_width)
		{
			switch (style)
			{
				case LineStyle.DASHED:
					return new double[] { 4.0 * line_width, 3.0 * line_width };
				default:
					return new double[0];
			}
		}
	}
}
