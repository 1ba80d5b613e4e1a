/*
 * The two axes along which a bitmap can be scaled.
 */
namespace Obrinex.PdfLib
{
  public enum PdfBitmapScales
  {
    Y,
    X,
  }
}
