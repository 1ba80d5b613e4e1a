/*
 * The two page axes, X and Y, for choosing a coordinate.
 */
namespace Obrinex.PdfLib
{
  public enum PdfCoordinateTypes
  {
    X,
    Y,
  }
}
