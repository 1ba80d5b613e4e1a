// Stand-in for XwPlot's Axis, LinearAxis and PhysicalAxis (XwPlot is not served): world range,
// world<->pixel mapping, tick computation and the drawing of an axis with its ticks and labels.
using System;
using System.Collections.Generic;
using System.Globalization;
using Xwt;
using Xwt.Drawing;

namespace XwPlot
{
	public abstract class Axis
	{
		internal const double LargeTickLength = 6, SmallTickLength = 3, TextGap = 3;

		protected Axis (double worldMin, double worldMax)
		{
			WorldMin = worldMin;
			WorldMax = worldMax;
		}

		protected Axis (Axis a)
		{
			WorldMin = a.WorldMin;
			WorldMax = a.WorldMax;
			Label = a.Label;
			Reversed = a.Reversed;
			Hidden = a.Hidden;
			LineColor = a.LineColor;
			LabelColor = a.LabelColor;
			TickTextColor = a.TickTextColor;
			TicksAngle = a.TicksAngle;
			LabelFont = a.LabelFont;
			TickTextFont = a.TickTextFont;
		}

		public double WorldMin { get; set; }
		public double WorldMax { get; set; }
		public string Label { get; set; } = string.Empty;
		public bool Reversed { get; set; }
		public bool Hidden { get; set; }
		public Color LineColor { get; set; } = new Color (0, 0, 0, 1);
		public Color LabelColor { get; set; } = new Color (0, 0, 0, 1);
		public Color TickTextColor { get; set; } = new Color (0, 0, 0, 1);
		internal Font LabelFont { get; set; } = Font.FromName ("sans 10");
		internal Font TickTextFont { get; set; } = Font.FromName ("sans 9");

		/// <summary>
		/// Direction the ticks point, in radians counter-clockwise from the axis direction (min
		/// to max); tick texts and the label go on that side.
		/// </summary>
		public double TicksAngle { get; set; } = 3.0 * Math.PI / 2.0;

		internal bool HasValidRange => double.IsFinite (WorldMin) && double.IsFinite (WorldMax) && WorldMax != WorldMin;

		/// <summary>
		/// Proportion along the axis; 0 at the PhysicalMin end unless Reversed.
		/// </summary>
		double Proportion (double world)
		{
			double prop = (world - WorldMin) / (WorldMax - WorldMin);
			return Reversed ? 1.0 - prop : prop;
		}

		public Point WorldToPhysical (double coord, Point physicalMin, Point physicalMax, bool clip)
		{
			double prop = Proportion (coord);
			if (clip)
				prop = Math.Clamp (prop, 0.0, 1.0);
			return new Point (physicalMin.X + prop * (physicalMax.X - physicalMin.X),
			                  physicalMin.Y + prop * (physicalMax.Y - physicalMin.Y));
		}

		/// <summary>
		/// The point is projected onto the axis line first.
		/// </summary>
		public double PhysicalToWorld (Point p, Point physicalMin, Point physicalMax, bool clip)
		{
			double dx = physicalMax.X - physicalMin.X, dy = physicalMax.Y - physicalMin.Y;
			double prop = ((p.X - physicalMin.X) * dx + (p.Y - physicalMin.Y) * dy) / (dx * dx + dy * dy);
			if (clip)
				prop = Math.Clamp (prop, 0.0, 1.0);
			if (Reversed)
				prop = 1.0 - prop;
			return WorldMin + prop * (WorldMax - WorldMin);
		}

		/// <summary>
		/// World positions of large and small ticks for an axis drawn over the given number of
		/// pixels, horizontal or not.
		/// </summary>
		internal abstract void GetTicks (double physicalLength, bool horizontal, out List<double> large, out List<double> small, out string format);

		/// <summary>
		/// Unit vector of the ticks in screen coordinates (y down).
		/// </summary>
		internal static Point TickDirection (Point physicalMin, Point physicalMax, double angle)
		{
			double dx = physicalMax.X - physicalMin.X, dy = -(physicalMax.Y - physicalMin.Y);
			double len = Math.Sqrt (dx * dx + dy * dy);
			if (len == 0)
				return new Point (0, 1);
			dx /= len;
			dy /= len;
			double tx = dx * Math.Cos (angle) - dy * Math.Sin (angle);
			double ty = dx * Math.Sin (angle) + dy * Math.Cos (angle);
			return new Point (tx, -ty);
		}

		static bool IsHorizontal (Point physicalMin, Point physicalMax)
			=> Math.Abs (physicalMax.X - physicalMin.X) >= Math.Abs (physicalMax.Y - physicalMin.Y);

		static double Length (Point a, Point b) => Math.Sqrt ((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));

		internal string TickText (double value, string format)
		{
			if (Math.Abs (value) < 1e-12 * Math.Max (Math.Abs (WorldMin), Math.Abs (WorldMax)))
				value = 0;
			return value.ToString (format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Room the axis needs beside the plot area (ticks, tick texts and label), measured across
		/// the axis.
		/// </summary>
		internal double Thickness (Point physicalMin, Point physicalMax)
		{
			if (Hidden)
				return 0;
			bool horizontal = IsHorizontal (physicalMin, physicalMax);
			double text = 0;
			if (HasValidRange) {
				GetTicks (Length (physicalMin, physicalMax), horizontal, out var large, out _, out string format);
				foreach (double t in large) {
					var size = new TextLayout { Font = TickTextFont, Text = TickText (t, format) }.GetSize ();
					text = Math.Max (text, horizontal ? size.Height : size.Width);
				}
			}
			double label = string.IsNullOrEmpty (Label) ? 0 : new TextLayout { Font = LabelFont, Text = Label }.GetSize ().Height + TextGap;
			return LargeTickLength + TextGap + text + TextGap + label;
		}

		internal void Draw (Context ctx, Point physicalMin, Point physicalMax)
		{
			if (Hidden)
				return;
			bool horizontal = IsHorizontal (physicalMin, physicalMax);
			Point dir = TickDirection (physicalMin, physicalMax, TicksAngle);

			ctx.Save ();
			// Half a pixel over, a 1 px line on whole pixel coordinates covers one pixel column.
			ctx.Translate (0.5, 0.5);
			ctx.SetLineWidth (1);
			ctx.SetLineDash (0);
			ctx.SetColor (LineColor);
			ctx.MoveTo (physicalMin);
			ctx.LineTo (physicalMax);
			ctx.Stroke ();

			double text_extent = 0;
			if (HasValidRange) {
				GetTicks (Length (physicalMin, physicalMax), horizontal, out var large, out var small, out string format);
				foreach (double t in small) {
					Point p = WorldToPhysical (t, physicalMin, physicalMax, false);
					ctx.MoveTo (p);
					ctx.LineTo (p.X + dir.X * SmallTickLength, p.Y + dir.Y * SmallTickLength);
				}
				foreach (double t in large) {
					Point p = WorldToPhysical (t, physicalMin, physicalMax, false);
					ctx.MoveTo (p);
					ctx.LineTo (p.X + dir.X * LargeTickLength, p.Y + dir.Y * LargeTickLength);
				}
				ctx.Stroke ();

				ctx.SetColor (TickTextColor);
				foreach (double t in large) {
					Point p = WorldToPhysical (t, physicalMin, physicalMax, false);
					var layout = new TextLayout { Font = TickTextFont, Text = TickText (t, format) };
					Size size = layout.GetSize ();
					double d = LargeTickLength + TextGap;
					Point anchor = new Point (p.X + dir.X * d, p.Y + dir.Y * d);
					// The text's near edge touches the anchor, centred along the axis.
					double x = horizontal ? anchor.X - size.Width / 2 : (dir.X < 0 ? anchor.X - size.Width : anchor.X);
					double y = horizontal ? (dir.Y < 0 ? anchor.Y - size.Height : anchor.Y) : anchor.Y - size.Height / 2;
					ctx.DrawTextLayout (layout, x, y + size.Height);
					text_extent = Math.Max (text_extent, horizontal ? size.Height : size.Width);
				}
			}

			if (!string.IsNullOrEmpty (Label)) {
				var layout = new TextLayout { Font = LabelFont, Text = Label };
				Size size = layout.GetSize ();
				double d = LargeTickLength + TextGap + text_extent + TextGap;
				Point mid = new Point ((physicalMin.X + physicalMax.X) / 2 + dir.X * d, (physicalMin.Y + physicalMax.Y) / 2 + dir.Y * d);
				ctx.SetColor (LabelColor);
				if (horizontal) {
					double y = dir.Y < 0 ? mid.Y - size.Height : mid.Y;
					ctx.DrawTextLayout (layout, mid.X - size.Width / 2, y + size.Height);
				} else {
					// Read from bottom to top; the text's height lies across the axis.
					double x = dir.X < 0 ? mid.X - size.Height : mid.X;
					ctx.Save ();
					ctx.Translate (x, mid.Y + size.Width / 2);
					ctx.Rotate (-90);
					ctx.DrawTextLayout (layout, 0, size.Height);
					ctx.Restore ();
				}
			}
			ctx.Restore ();
		}
	}

	public class LinearAxis : Axis
	{
		public LinearAxis (double worldMin, double worldMax)
			: base (worldMin, worldMax)
		{
		}

		public LinearAxis (LinearAxis a)
			: base (a)
		{
		}

		/// <summary>
		/// Large ticks step by 1, 2 or 5 times a power of ten, the smallest step that keeps them
		/// at least 50 px (horizontal) or 35 px (vertical) apart; small ticks split a step in 5
		/// (in 4 for a step of 2). The tick text shows as many decimals as the step needs.
		/// </summary>
		internal override void GetTicks (double physicalLength, bool horizontal, out List<double> large, out List<double> small, out string format)
		{
			large = new List<double> ();
			small = new List<double> ();
			format = "0";
			double min = Math.Min (WorldMin, WorldMax), max = Math.Max (WorldMin, WorldMax);
			double range = max - min;
			if (!double.IsFinite (range) || range <= 0 || physicalLength <= 0)
				return;

			double max_ticks = Math.Max (1.0, physicalLength / (horizontal ? 50.0 : 35.0));
			double rough = range / max_ticks;
			double magnitude = Math.Pow (10, Math.Floor (Math.Log10 (rough)));
			double nice = 10;
			foreach (double candidate in new[] { 1.0, 2.0, 5.0 }) {
				if (candidate * magnitude >= rough * (1 - 1e-9)) {
					nice = candidate;
					break;
				}
			}
			double step = nice * magnitude;
			double small_step = step / (nice == 2 ? 4 : 5);
			double eps = step * 1e-9;

			for (double k = Math.Ceiling ((min - eps) / step); k * step <= max + eps; k++)
				large.Add (k * step);
			for (double k = Math.Ceiling ((min - eps) / small_step); k * small_step <= max + eps; k++) {
				double v = k * small_step;
				if (Math.Abs (Math.IEEERemainder (v, step)) > eps)
					small.Add (v);
			}

			int decimals = Math.Max (0, -(int) Math.Floor (Math.Log10 (step) + 1e-9));
			format = decimals == 0 ? "0" : "0." + new string ('0', decimals);
		}
	}

	/// <summary>
	/// An axis placed on the page: its world range runs from PhysicalMin to PhysicalMax (pixels).
	/// </summary>
	public class PhysicalAxis
	{
		public PhysicalAxis (Axis axis, Point physicalMin, Point physicalMax)
		{
			Axis = axis;
			PhysicalMin = physicalMin;
			PhysicalMax = physicalMax;
		}

		public Axis Axis { get; }
		public Point PhysicalMin { get; }
		public Point PhysicalMax { get; }

		public Point WorldToPhysical (double coord, bool clip) => Axis.WorldToPhysical (coord, PhysicalMin, PhysicalMax, clip);
	}
}
