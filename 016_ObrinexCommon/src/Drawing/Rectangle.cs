/*
 * Mutable value type holding a position and a size, and copies are independent. Nothing keeps the
 * width or height non-negative.
 */
namespace Obrinex.Common
{
	/// <summary>
	/// An axis-aligned rectangle in device units.
	/// </summary>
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

		public Xwt.Rectangle ToXwtRectangle ()
		{
			return new Xwt.Rectangle (X, Y, Width, Height);
		}
	}
}
