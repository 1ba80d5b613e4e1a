/*
 * A mutable pair of double coordinates, set at construction and writable afterwards.
 */
namespace Obrinex.PdfLib
{
  public class PdfPoint
  {
    public double X { get; set; }
    public double Y { get; set; }

    public PdfPoint(double x, double y)
    {
      X = x;
      Y = y;
    }
  }
}
