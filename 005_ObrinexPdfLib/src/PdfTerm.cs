/*
 * One piece of text with its kind and measured width; a new term is an empty Word of width zero.
 */
namespace Obrinex.PdfLib
{
  public class PdfTerm
  {
    #region Creator/Destructor

    public PdfTerm()
    {
      TermType = PdfTermtypes.Word;
      Width = 0;
      Content = string.Empty;
    }

    #endregion

    #region Properties

    public PdfTermtypes TermType { get; set; }
    public string Content { get; set; }
    public double Width { get; set; }

    #endregion
  }
}
