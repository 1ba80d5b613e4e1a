// Stand-in for XwPlot's LegendBase and Legend (XwPlot is not served): a box listing the labelled
// plots, each with a sample of its line or marker, attached to a corner of the plot area.
using System;
using System.Collections;
using Xwt;
using Xwt.Drawing;

namespace XwPlot
{
	public abstract class LegendBase
	{
		public enum BorderType
		{
			Line,
		}

		public BorderType BorderStyle { get; set; }
		public Color BackgroundColor { get; set; } = new Color (1, 1, 1, 1);
		internal Color BorderColor { get; } = new Color (0, 0, 0, 1);
		internal Color TextColor { get; } = new Color (0, 0, 0, 1);
		public Font Font { get; set; } = Font.FromName ("sans 9");
	}

	public class Legend : LegendBase
	{
		/// <summary>
		/// Inside keeps the legend within the plot area at the attached edge.
		/// </summary>
		public enum Placement
		{
			Inside,
		}

		const double Margin = 4, SampleWidth = 20;

		XAxisPosition x_attach = XAxisPosition.Top;
		YAxisPosition y_attach = YAxisPosition.Right;

		/// <summary>
		/// Placement against the left or right edge (the one the y axis is attached at).
		/// </summary>
		public Placement VerticalEdgePlacement { get; set; }

		/// <summary>
		/// Placement against the top or bottom edge (the one the x axis is attached at).
		/// </summary>
		public Placement HorizontalEdgePlacement { get; set; }

		public double XOffset { get; set; }
		public double YOffset { get; set; }

		public void AttachTo (XAxisPosition xa, YAxisPosition ya)
		{
			x_attach = xa;
			y_attach = ya;
		}

		static bool Listed (object drawable) => drawable is IPlot plot && !string.IsNullOrEmpty (plot.Label);

		Size RowSize (string text) => new TextLayout { Font = Font, Text = text }.GetSize ();

		internal Size GetSize (ArrayList drawables)
		{
			double width = 0, height = 0;
			foreach (object d in drawables) {
				if (!Listed (d))
					continue;
				Size row = RowSize (((IPlot) d).Label);
				width = Math.Max (width, row.Width);
				height += row.Height;
			}
			return height == 0 ? new Size (0, 0) : new Size (SampleWidth + 3 * Margin + width, height + 2 * Margin);
		}

		/// <summary>
		/// Top-left corner for a legend of the given size beside the plot area.
		/// </summary>
		internal Point GetPosition (Xwt.Rectangle plot_area, Size size)
		{
			double x = y_attach == YAxisPosition.Right ? plot_area.Right - size.Width : plot_area.Left;
			double y = x_attach == XAxisPosition.Bottom ? plot_area.Bottom - size.Height : plot_area.Top;
			return new Point (x + XOffset, y + YOffset);
		}

		public void Draw (Context ctx, Point position, ArrayList drawables, double scale)
		{
			Size size = GetSize (drawables);
			if (size.Height == 0)
				return;
			ctx.Save ();
			ctx.Translate (position.X, position.Y);
			ctx.Scale (scale, scale);
			ctx.Rectangle (0, 0, size.Width, size.Height);
			ctx.SetColor (BackgroundColor);
			ctx.Fill ();
			ctx.Rectangle (0.5, 0.5, size.Width - 1, size.Height - 1);
			ctx.SetColor (BorderColor);
			ctx.SetLineWidth (1);
			ctx.SetLineDash (0);
			ctx.Stroke ();
			double y = Margin;
			foreach (object d in drawables) {
				if (!Listed (d))
					continue;
				var plot = (IPlot) d;
				var layout = new TextLayout { Font = Font, Text = plot.Label };
				Size row = layout.GetSize ();
				plot.DrawInLegend (ctx, new Xwt.Rectangle (Margin, y, SampleWidth, row.Height));
				ctx.SetColor (TextColor);
				ctx.DrawTextLayout (layout, 2 * Margin + SampleWidth, y + row.Height);
				y += row.Height;
			}
			ctx.Restore ();
		}
	}
}
