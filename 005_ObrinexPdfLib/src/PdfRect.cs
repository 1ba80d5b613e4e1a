/*
 * A mutable rectangle of position and size in doubles; the parameterless constructor gives all
 * zeros, which PdfTable then fills field by field.
 */
namespace Obrinex.PdfLib
{
  public class PdfRect
  {
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }

    public PdfRect(double x, double y, double width, double height)
    {
      X = x;
      Y = y;
      Height = height;
      Width = width;
    }

    public PdfRect() : this(0, 0, 0, 0)
    {
    }
  }
}
