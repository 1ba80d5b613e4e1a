/*
 * Writes a bold "Conclusion:" heading and a sentence stating that the selected substance was
 * identified. When the report does not carry a customer result, it also draws a line with two
 * checkbox rows labeled yes and no. The boxes are rectangles placed at the current Y position.
 * Each label is raised slightly and then moved back, so both boxes share one Y position. A final
 * feed uses the height of whichever paragraph was drawn last.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.FinalResult;

public class CommonFinalResult : IDraw {
  #region Public Methods

  public bool Draw(PdfArgs args) {
    // write "conclusion"
    args.Layout.Feed(args.ReferenceParagraphFeed * 1.1);
    args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize,
      PdfColors.Black);
    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph(Catalog.GetString("Conclusion:"))) {
      return false;
    }

    var substanceName = args.Info.SelectedName;

    args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize,
      PdfColors.Black);
    args.Layout.XPosition = args.ReferenceTabIndent;
    var conclusion = string.Format(
      Catalog.GetString("{0} has been clearly identified."), substanceName);
    if (!args.Layout.AddParagraph(conclusion)) {
      return false;
    }

    // write "customer used device?"
    if (!args.Info.CustomerResult) {
      // The gap before the checkboxes is 1.6 times the height of the conclusion paragraph.
      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height * 1.6);

      var rect = new PdfRect(args.ReferenceTabIndent, args.Layout.YPosition,
        args.ReferenceFontSize, args.ReferenceFontSize);
      if (!args.Layout.AddRectangle(rect, 0.5, PdfColors.Black)) {
        return false;
      }

      // adapt y position, since we can't use base line shift
      args.Layout.YPosition -= 0.15 * args.ReferenceFontSize;
      // The box is one font size wide, so starting the label at 1.2 font sizes leaves a gap of 0.2
      // font sizes.
      args.Layout.XPosition = args.ReferenceTabIndent +
        (args.ReferenceFontSize * 1.2);
      if (!args.Layout.AddParagraph(Catalog.GetString("Yes"))) {
        return false;
      }
      args.Layout.YPosition += 0.15 * args.ReferenceFontSize;

      // The "No" box starts 50 units to the right of the "Yes" box, on the same Y position.
      double negativeOffsetInMm = 50;
      rect = new PdfRect(args.ReferenceTabIndent + negativeOffsetInMm,
        args.Layout.YPosition, args.ReferenceFontSize, args.ReferenceFontSize);
      if (!args.Layout.AddRectangle(rect, 0.5, PdfColors.Black)) {
        return false;
      }

      // adapt y position, since we can't use base line shift
      args.Layout.YPosition -= 0.15 * args.ReferenceFontSize;
      args.Layout.XPosition = args.ReferenceTabIndent +
        negativeOffsetInMm + (args.ReferenceFontSize * 1.2);
      if (!args.Layout.AddParagraph(Catalog.GetString("No"))) {
        return false;
      }
      args.Layout.YPosition += 0.15 * args.ReferenceFontSize;

    }

    // to get the next feed automatically correctly calculated
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    return true;
  }

  #endregion Public Methods
}
