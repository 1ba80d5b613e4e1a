// Stand-in for Xwt's Point, Size and Rectangle (the Xwt toolkit is not served): plain value types
// in device units, with the members that the plot engine and XwPlot stand-in use.
namespace Xwt
{
	public struct Point
	{
		public Point (double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }

	}

	public struct Size
	{
		public Size (double width, double height)
		{
			Width = width;
			Height = height;
		}

		public double Width { get; set; }
		public double Height { get; set; }
	}

	public struct Rectangle
	{
		public Rectangle (double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
	}
}
