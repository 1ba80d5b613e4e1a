/*
 * Classifies a layout failure by axis and direction; None means unclassified.
 */
namespace Obrinex.PdfLib
{
  public enum PdfLayoutErrorTypes
  {
    None,
    XExceedance,
    XUndercut,
    YExceedance,
    YUndercut
  }
}
