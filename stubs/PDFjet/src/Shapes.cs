// Stand-in for PDFjet.NET's Line, Path and Point: straight lines, polygons (stroked or filled)
// and circles around a point, in top-left page coordinates, drawn with PDFsharp.
using System.Collections.Generic;
using System.Linq;
using PdfSharp.Drawing;

namespace PDFjet.NET
{
	public class Line
	{
		readonly double x1, y1, x2, y2;
		int color;
		double width = 0.3;

		public Line (double x1, double y1, double x2, double y2)
		{
			this.x1 = x1;
			this.y1 = y1;
			this.x2 = x2;
			this.y2 = y2;
		}

		public void SetColor (int color) => this.color = color;

		public void SetWidth (double width) => this.width = width;

		public void DrawOn (Page page)
		{
			page.Graphics.DrawLine (new XPen (Page.ToColor (color), width), x1, y1, x2, y2);
		}
	}

	public class Path
	{
		readonly List<Point> points = new List<Point> ();
		bool close_path;
		bool fill_shape;
		int color;
		double width = 0.3;

		public void Add (Point point) => points.Add (point);

		public void SetClosePath (bool close_path) => this.close_path = close_path;

		public void SetFillShape (bool fill_shape) => this.fill_shape = fill_shape;

		public void SetColor (int color) => this.color = color;

		public void SetWidth (double width) => this.width = width;

		public void DrawOn (Page page)
		{
			XPoint[] corners = points.Select (p => new XPoint (p.X, p.Y)).ToArray ();
			if (fill_shape)
				page.Graphics.DrawPolygon (new XSolidBrush (Page.ToColor (color)), corners, XFillMode.Winding);
			else if (close_path)
				page.Graphics.DrawPolygon (new XPen (Page.ToColor (color), width), corners);
			else
				page.Graphics.DrawLines (new XPen (Page.ToColor (color), width), corners);
		}
	}

	public class Point
	{
		double radius = 2;
		bool fill_shape;
		int color;
		double line_width = 0.3;

		public Point (double x, double y)
		{
			X = x;
			Y = y;
		}

		internal double X { get; }
		internal double Y { get; }

		public void SetRadius (double radius) => this.radius = radius;

		public void SetFillShape (bool fill_shape) => this.fill_shape = fill_shape;

		public void SetColor (int color) => this.color = color;

		public void SetLineWidth (double line_width) => this.line_width = line_width;

		/// <summary>Draws the point as a circle of its radius around it.</summary>
		public void DrawOn (Page page)
		{
			if (fill_shape)
				page.Graphics.DrawEllipse (new XSolidBrush (Page.ToColor (color)), X - radius, Y - radius, 2 * radius, 2 * radius);
			else
				page.Graphics.DrawEllipse (new XPen (Page.ToColor (color), line_width), X - radius, Y - radius, 2 * radius, 2 * radius);
		}
	}
}
