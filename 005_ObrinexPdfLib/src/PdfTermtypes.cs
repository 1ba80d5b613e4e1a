/*
 * The kinds of pieces a text can be split into, from brackets to words.
 */
namespace Obrinex.PdfLib
{
  public enum PdfTermtypes
  {
    OpeningBracket,
    ClosingBracket,
    WhiteSpace,
    NewLine,
    Tabulator,
    Word
  }
}
