// Stand-in for XwPlot.Grid (XwPlot is not served): grid lines at the axes' ticks, drawn in the
// plot area.
using System;
using System.Collections.Generic;
using Xwt;
using Xwt.Drawing;

namespace XwPlot
{
	public class Grid : IDrawable
	{
		/// <summary>
		/// Fine draws lines at the large ticks and lighter lines at the small ticks.
		/// </summary>
		public enum GridType
		{
			Fine,
		}

		public GridType VerticalGridType { get; set; }
		public GridType HorizontalGridType { get; set; }
		public Color MajorGridColor { get; set; } = new Color (0.5, 0.5, 0.5, 1);
		public double[] MajorGridDash { get; set; }
		internal Color MinorGridColor { get; } = new Color (0.85, 0.85, 0.85, 1);

		/// <summary>
		/// Vertical lines stand at the x ticks and span the y axis; horizontal ones the other way.
		/// </summary>
		public void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis)
		{
			ctx.Save ();
			ctx.SetLineWidth (1);
			DrawLines (ctx, xAxis, true, yAxis.PhysicalMin.Y, yAxis.PhysicalMax.Y);
			DrawLines (ctx, yAxis, false, xAxis.PhysicalMin.X, xAxis.PhysicalMax.X);
			ctx.Restore ();
		}

		void DrawLines (Context ctx, PhysicalAxis axis, bool vertical_lines, double from, double to)
		{
			if (!axis.Axis.HasValidRange)
				return;
			double length = vertical_lines ? axis.PhysicalMax.X - axis.PhysicalMin.X : axis.PhysicalMin.Y - axis.PhysicalMax.Y;
			axis.Axis.GetTicks (Math.Abs (length), vertical_lines, out var large, out var small, out _);
			ctx.SetColor (MinorGridColor);
			ctx.SetLineDash (0);
			Stroke (ctx, small, axis, vertical_lines, from, to);
			ctx.SetColor (MajorGridColor);
			ctx.SetLineDash (0, MajorGridDash);
			Stroke (ctx, large, axis, vertical_lines, from, to);
		}

		static void Stroke (Context ctx, List<double> ticks, PhysicalAxis axis, bool vertical_lines, double from, double to)
		{
			foreach (double t in ticks) {
				Point p = axis.WorldToPhysical (t, false);
				if (vertical_lines) {
					ctx.MoveTo (p.X, from);
					ctx.LineTo (p.X, to);
				} else {
					ctx.MoveTo (from, p.Y);
					ctx.LineTo (to, p.Y);
				}
			}
			ctx.Stroke ();
		}
	}
}
