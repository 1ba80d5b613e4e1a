/*
 * Horizontal alignment choices for paragraphs and footers; Left is the default for a cell.
 */
namespace Obrinex.PdfLib
{
  public enum PdfTextAlignments
  {
    Left,
    Right,
    Center,
    Block
  }
}
