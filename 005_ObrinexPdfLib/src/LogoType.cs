/*
 * Selectable logo variants, numbered from zero upward.
 */
namespace Obrinex.PdfLib
{
  public enum LogoType
  {
    ApoIdent = 0,
    Obrinex,
    Drarano,
  }
}
