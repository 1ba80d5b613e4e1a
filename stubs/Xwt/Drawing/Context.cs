// Stand-in for Xwt.Drawing.Context (the Xwt toolkit is not served): the drawing calls of the plot
// engine handed on to a Cairo.Context. Angles are in degrees. DrawTextLayout puts the bottom-left
// corner of the text at the given point, so text stands above it (the cross-hair label and text
// annotations are placed that way). Fill with no path fills the whole clip area.
using System;

namespace Xwt.Drawing
{
	public class Context : IDisposable
	{
		readonly Cairo.Context cr;

		public Context (Cairo.Context cairo_context)
		{
			cr = cairo_context;
		}

		public void Save () => cr.Save ();

		public void Restore () => cr.Restore ();

		public void SetColor (Color color) => cr.SetSourceRGBA (color.Red, color.Green, color.Blue, color.Alpha);

		public void SetLineWidth (double width) => cr.LineWidth = width;

		/// <summary>
		/// A null or empty pattern gives a solid line.
		/// </summary>
		public void SetLineDash (double offset, params double[] pattern)
		{
			cr.SetDash (pattern ?? Array.Empty<double> (), offset);
		}

		public void NewPath () => cr.NewPath ();

		public void MoveTo (double x, double y) => cr.MoveTo (x, y);

		public void MoveTo (Point p) => cr.MoveTo (p.X, p.Y);

		public void LineTo (double x, double y) => cr.LineTo (x, y);

		public void LineTo (Point p) => cr.LineTo (p.X, p.Y);

		public void Rectangle (double x, double y, double width, double height) => cr.Rectangle (x, y, width, height);

		public void Rectangle (Rectangle rectangle) => cr.Rectangle (rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

		public void Arc (double xc, double yc, double radius, double angle1, double angle2)
		{
			cr.NewSubPath ();
			cr.Arc (xc, yc, radius, angle1 * Math.PI / 180.0, angle2 * Math.PI / 180.0);
		}

		public void ClosePath () => cr.ClosePath ();

		public void Translate (double tx, double ty) => cr.Translate (tx, ty);

		public void Rotate (double angle) => cr.Rotate (angle * Math.PI / 180.0);

		public void Scale (double sx, double sy) => cr.Scale (sx, sy);

		public void Clip () => cr.Clip ();

		public void Stroke () => cr.Stroke ();

		public void Fill ()
		{
			if (cr.HasCurrentPoint)
				cr.Fill ();
			else
				cr.Paint ();
		}

		public void FillPreserve () => cr.FillPreserve ();

		public void DrawTextLayout (TextLayout layout, Point location) => DrawTextLayout (layout, location.X, location.Y);

		public void DrawTextLayout (TextLayout layout, double x, double y)
		{
			using (var pango_layout = layout.CreateLayout (cr)) {
				pango_layout.GetPixelSize (out int width, out int height);
				cr.MoveTo (x, y - height);
				Pango.CairoHelper.ShowLayout (cr, pango_layout);
				cr.NewPath ();
			}
		}

		public void DrawImage (BitmapImage image, double x, double y, double alpha)
		{
			image.WithSurface (surface => {
				cr.Save ();
				cr.Translate (x, y);
				cr.SetSourceSurface (surface, 0, 0);
				cr.PaintWithAlpha (alpha);
				cr.Restore ();
			});
		}

		public void DrawImage (BitmapImage image, Rectangle target)
		{
			image.WithSurface (surface => {
				cr.Save ();
				cr.Rectangle (target.X, target.Y, target.Width, target.Height);
				cr.Clip ();
				cr.Translate (target.X, target.Y);
				cr.Scale (target.Width / image.Width, target.Height / image.Height);
				cr.SetSourceSurface (surface, 0, 0);
				cr.Paint ();
				cr.Restore ();
			});
		}

		public void Dispose () => cr.Dispose ();
	}
}
