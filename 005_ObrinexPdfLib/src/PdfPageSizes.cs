/*
 * Gives the PDFjet page-size arrays for A3, A4, A5, B5 and Letter in both orientations;
 * UpdateChanges builds its Layout from A4_LANDSCAPE. Readonly fixes only each field's reference,
 * so the elements of these arrays can still be written.
 */
namespace Obrinex.PdfLib
{
  /// <summary>
  /// Defines several PDF page sizes
  /// </summary>
  public static class PdfPageSizes
  {

    #region Members
    
    public static readonly float[] A3_PORTRAIT = PDFjet.NET.A3.PORTRAIT;
    public static readonly float[] A3_LANDSCAPE = PDFjet.NET.A3.LANDSCAPE;
    public static readonly float[] A4_PORTRAIT = PDFjet.NET.A4.PORTRAIT;
    public static readonly float[] A4_LANDSCAPE = PDFjet.NET.A4.LANDSCAPE;
    public static readonly float[] A5_PORTRAIT = PDFjet.NET.A5.PORTRAIT;
    public static readonly float[] A5_LANDSCAPE = PDFjet.NET.A5.LANDSCAPE;
    public static readonly float[] B5_PORTRAIT = PDFjet.NET.B5.PORTRAIT;
    public static readonly float[] B5_LANDSCAPE = PDFjet.NET.B5.LANDSCAPE;
    public static readonly float[] LETTER_PORTRAIT = PDFjet.NET.Letter.PORTRAIT;
    public static readonly float[] LETTER_LANDSCAPE = PDFjet.NET.Letter.LANDSCAPE;

    #endregion
  }
}
