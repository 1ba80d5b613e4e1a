/*
 * Writes a smaller "Disclaimer" heading and three bulleted statements. Each bullet and its text
 * are drawn at the same Y position, with the text shifted right past the bullet. The method
 * returns false on the first failed paragraph. Unlike the first two items, the last one has no
 * feed after it.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Disclaimer;

public class QuantificationDisclaimer : IDraw {
  #region Public Methods

  public bool Draw(PdfArgs args) {
    args.Layout.Feed(20);
    // The disclaimer uses 80% of the reference size. For example, a reference size of 10 gives 8.
    args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize,
      PdfColors.Black);
    var disclaimer = Catalog.GetString("Disclaimer");
    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph(disclaimer)) {
      return false;
    }

    // to get the next feed automatically correctly calculated
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    var bullet = "-";
    // The indent for the text is the bullet's measured width plus 10. With a bullet 3 wide, the
    // text starts at 20 + 13 = 33.
    var bulletWidth = args.Layout.MeasureString(bullet) + 10;
    double bulletOffsetX = 20;
    args.Layout.XPosition = bulletOffsetX;
    if (!args.Layout.AddParagraph(bullet)) {
      return false;
    }
    args.Layout.XPosition = bulletOffsetX + bulletWidth;
    disclaimer = Catalog.GetString("Method is based on a statistical prediction model.");
    if (!args.Layout.AddParagraph(disclaimer)) {
      return false;
    }

    // to get the next feed automatically correctly calculated
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    args.Layout.XPosition = bulletOffsetX;
    if (!args.Layout.AddParagraph(bullet)) {
      return false;
    }
    args.Layout.XPosition = bulletOffsetX + bulletWidth;
    disclaimer = Catalog.GetString("It is not intended as a confirmatory method and does not replace compendial reference methods.");
    if (!args.Layout.AddParagraph(disclaimer)) {
      return false;
    }

    // to get the next feed automatically correctly calculated
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    args.Layout.XPosition = bulletOffsetX;
    if (!args.Layout.AddParagraph(bullet)) {
      return false;
    }
    args.Layout.XPosition = bulletOffsetX + bulletWidth;
    // No feed follows this last paragraph, so the layout's Y position is left at where this item
    // was placed.
    disclaimer = Catalog.GetString("Results may vary depending on the sample, sample preparation, measurement conditions, and inherent variability of\nthe material.");
    if (!args.Layout.AddParagraph(disclaimer)) {
      return false;
    }
    return true;
  }

  #endregion Public Methods
}
