/*
 * Writes a "Comment:" label at the left margin, then the report's comment text indented by the tab
 * width, then feeds past it.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Comment;

public class CommonComment : IDraw {
  #region Methods

  bool IDraw.Draw(PdfArgs args) {
    args.Layout.Feed(1.2 * args.ReferenceParagraphFeed);
    args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);

    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph(Catalog.GetString("Comment:"))) {
      return false;
    }

    args.Layout.XPosition = args.ReferenceTabIndent;
    // The comment is placed at the Y position the label used, with no feed in between, so the two
    // start on the same line.
    if (!args.Layout.AddParagraph(args.Info.Comment)) {
      return false;
    }

    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);
    return true;
  }

  #endregion Methods
}
