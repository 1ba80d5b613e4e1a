/*
 * Writes the protocol's address block. It draws the date and test ID right-aligned, then the
 * company, address and operator left-aligned, and stops at the first failed paragraph.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Address;

public class CommonAddress : IDraw {
  #region Public Methods

  public bool Draw(PdfArgs args) {
    // some more offset from "Obrinex header info"
    args.Layout.Feed(3 * 10);
    args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
    #pragma warning disable CS0612
    // The "d" format is the short date pattern of the current culture. The leading newline moves
    // the text down one line.
    var text = string.Format(Catalog.GetString("\nDate: {0}\nTest ID: {1}"),
      args.Info.Date.ToString("d"), args.Info.TestId);
    #pragma warning restore CS0612
    if (!args.Layout.AddParagraph(text, PdfTextAlignments.Right)) {
      return false;
    }

    var format = Catalog.GetString("{0}\n{1}, {2}\nOperator name: {3}");
    // The order of the array fixes the placeholders: {0} company, {1} street, {2} town, {3}
    // operator.
    var span = new [] { args.Info.Company, args.Info.Street, args.Info.Town,
      args.Info.Operator };
    text = string.Format(format, span);
    if (!args.Layout.AddParagraph(text)) {
      return false;
    }

    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);
    return true;
  }

  #endregion Public Methods
}
