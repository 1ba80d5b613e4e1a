// Stand-in for XwPlot's LinePlot, PointPlot, Marker and FilledRegion (XwPlot is not served): data
// drawn against a pair of physical axes; the surface clips them to the plot area.
using System;
using System.Collections.Generic;
using Xwt;
using Xwt.Drawing;

namespace XwPlot
{
	public abstract class SequencePlot : IPlot
	{
		public IList<double> AbscissaData { get; set; }
		public IList<double> OrdinateData { get; set; }
		public string Label { get; set; }

		internal int Count => Math.Min (AbscissaData?.Count ?? 0, OrdinateData?.Count ?? 0);

		internal Point ToPhysical (int i, PhysicalAxis xAxis, PhysicalAxis yAxis)
			=> new Point (xAxis.WorldToPhysical (AbscissaData[i], false).X, yAxis.WorldToPhysical (OrdinateData[i], false).Y);

		internal bool IsFinite (int i) => double.IsFinite (AbscissaData[i]) && double.IsFinite (OrdinateData[i]);

		static Axis Suggest (IList<double> data, int count)
		{
			double min = double.PositiveInfinity, max = double.NegativeInfinity;
			for (int i = 0; i < count; i++) {
				if (double.IsFinite (data[i])) {
					min = Math.Min (min, data[i]);
					max = Math.Max (max, data[i]);
				}
			}
			return min <= max ? new LinearAxis (min, max) : null;
		}

		public Axis SuggestXAxis () => Suggest (AbscissaData, Count);

		public Axis SuggestYAxis () => Suggest (OrdinateData, Count);

		public abstract void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis);

		public abstract void DrawInLegend (Context ctx, Xwt.Rectangle area);
	}

	public class LinePlot : SequencePlot
	{
		public Color LineColor { get; set; } = new Color (0, 0, 0, 1);
		public double LineWidth { get; set; } = 1;
		public double[] LineDash { get; set; }

		/// <summary>
		/// Indices of points after which the line is interrupted.
		/// </summary>
		public IList<int> Gaps { get; set; }

		/// <summary>
		/// Adds the line as a path; it is interrupted after gap indices and at non-finite points.
		/// </summary>
		internal void AddPath (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis)
		{
			var gaps = Gaps == null ? null : new HashSet<int> (Gaps);
			bool pen_down = false;
			for (int i = 0; i < Count; i++) {
				if (!IsFinite (i)) {
					pen_down = false;
					continue;
				}
				Point p = ToPhysical (i, xAxis, yAxis);
				if (pen_down)
					ctx.LineTo (p);
				else
					ctx.MoveTo (p);
				pen_down = gaps == null || !gaps.Contains (i);
			}
		}

		void SetPen (Context ctx)
		{
			ctx.SetColor (LineColor);
			ctx.SetLineWidth (LineWidth);
			ctx.SetLineDash (0, LineDash);
		}

		public override void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis)
		{
			ctx.Save ();
			SetPen (ctx);
			AddPath (ctx, xAxis, yAxis);
			ctx.Stroke ();
			ctx.Restore ();
		}

		public override void DrawInLegend (Context ctx, Xwt.Rectangle area)
		{
			ctx.Save ();
			SetPen (ctx);
			ctx.MoveTo (area.Left, area.Top + area.Height / 2);
			ctx.LineTo (area.Right, area.Top + area.Height / 2);
			ctx.Stroke ();
			ctx.Restore ();
		}
	}

	public class Marker
	{
		public enum MarkerType
		{
			Circle,
		}

		public Marker ()
		{
		}

		public Marker (MarkerType type, int size, Color color)
		{
			Type = type;
			Size = size;
			LineColor = color;
			FillColor = color;
		}

		public MarkerType Type { get; set; }
		public int Size { get; set; } = 6;
		public Color LineColor { get; set; } = new Color (0, 0, 0, 1);
		internal Color FillColor { get; set; } = new Color (0, 0, 0, 1);
		public double LineWidth { get; set; } = 1;
		public bool Filled { get; set; }

		/// <summary>
		/// A line from each point down to the bottom of the plot area.
		/// </summary>
		public bool DropLine { get; set; }

		/// <summary>
		/// This stub ignores Type and always draws a circle, and its MarkerType holds only Circle.
		/// XwPlot's Marker has more types and draws other shapes for them, such as crosses, squares
		/// and triangles.
		/// </summary>
		internal void Draw (Context ctx, double x, double y)
		{
			double r = Size / 2.0;
			ctx.NewPath ();
			ctx.Arc (x, y, r, 0, 360);
			if (Filled) {
				ctx.SetColor (FillColor);
				ctx.FillPreserve ();
			}
			ctx.SetColor (LineColor);
			ctx.SetLineWidth (LineWidth);
			ctx.Stroke ();
		}
	}

	public class PointPlot : SequencePlot
	{
		public PointPlot ()
			: this (new Marker ())
		{
		}

		public PointPlot (Marker marker)
		{
			Marker = marker;
		}

		public Marker Marker { get; set; }

		public override void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis)
		{
			ctx.Save ();
			ctx.SetLineDash (0);
			for (int i = 0; i < Count; i++) {
				if (!IsFinite (i))
					continue;
				Point p = ToPhysical (i, xAxis, yAxis);
				if (Marker.DropLine) {
					ctx.SetColor (Marker.LineColor);
					ctx.SetLineWidth (Marker.LineWidth);
					ctx.MoveTo (p);
					ctx.LineTo (p.X, yAxis.PhysicalMin.Y);
					ctx.Stroke ();
				}
				Marker.Draw (ctx, p.X, p.Y);
			}
			ctx.Restore ();
		}

		public override void DrawInLegend (Context ctx, Xwt.Rectangle area)
		{
			ctx.Save ();
			Marker.Draw (ctx, area.Left + area.Width / 2, area.Top + area.Height / 2);
			ctx.Restore ();
		}
	}

	/// <summary>
	/// The area between two lines, filled; the lines themselves are not stroked. It has no legend
	/// entry.
	/// </summary>
	public class FilledRegion : IPlot
	{
		readonly LinePlot lp1, lp2;

		public FilledRegion (LinePlot lp1, LinePlot lp2)
		{
			this.lp1 = lp1;
			this.lp2 = lp2;
		}

		public Color FillColor { get; set; } = new Color (0, 0, 0, 1);

		public string Label => null;

		public Axis SuggestXAxis () => Union (lp1.SuggestXAxis (), lp2.SuggestXAxis ());

		public Axis SuggestYAxis () => Union (lp1.SuggestYAxis (), lp2.SuggestYAxis ());

		static Axis Union (Axis a, Axis b)
		{
			if (a == null || b == null)
				return a ?? b;
			return new LinearAxis (Math.Min (a.WorldMin, b.WorldMin), Math.Max (a.WorldMax, b.WorldMax));
		}

		public void DrawInLegend (Context ctx, Xwt.Rectangle area)
		{
		}

		public void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis)
		{
			if (lp1.Count + lp2.Count == 0)
				return;
			ctx.Save ();
			ctx.NewPath ();
			for (int i = 0; i < lp1.Count; i++)
				Add (ctx, lp1.ToPhysical (i, xAxis, yAxis), i == 0);
			for (int i = lp2.Count - 1; i >= 0; i--)
				Add (ctx, lp2.ToPhysical (i, xAxis, yAxis), false);
			ctx.ClosePath ();
			ctx.SetColor (FillColor);
			ctx.Fill ();
			ctx.Restore ();
		}

		static void Add (Context ctx, Point p, bool first)
		{
			if (first)
				ctx.MoveTo (p);
			else
				ctx.LineTo (p);
		}
	}
}
