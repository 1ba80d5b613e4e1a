/*
 * Holds one table cell's text and styling. Both constructors go through CreateCell, which gives
 * Helvetica at size 10 in black, left alignment and the transparent background marker.
 */
using PDFjet.NET;

namespace Obrinex.PdfLib
{
  public class PdfTableStringCell
  {
    #region Creator/Destructor

    public PdfTableStringCell()
    {
      CreateCell(string.Empty);
    }

    public PdfTableStringCell(string value)
    {
      CreateCell(value);
    }

    void CreateCell(string value)
    {
      Value = value;
      this.FontType = PdfFontTypes.HELVETICA;
      this.FontColor = PdfColors.Black;
      this.FontSize = 10;
      this.MeasuredTextSize = new PdfRect(0, 0, 0, 0);
      this.Align = PdfTextAlignments.Left;
      this.BackgroundColor = PdfColors.Transparence;
    }

    #endregion

    #region Properties

    public string Value { get; set; }
    public CoreFont FontType { get; set; }
    public int FontColor { get; set; }
    public double FontSize { get; set; }
    /// <summary>
    /// Stays zero until PdfTable's constructor stores the measured paragraph size, which Draw then
    /// uses to center the text vertically.
    /// </summary>
    public PdfRect MeasuredTextSize { get; set; }
    public PdfTextAlignments Align { get; set; }
    public int BackgroundColor { get; set; }

    #endregion
  }
}
