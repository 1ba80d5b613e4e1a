/*
 * Writes the classification advice paragraph, then a list line with an asterisk and the
 * classification's substance names joined by "; ". It returns false as soon as any paragraph
 * fails.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Advice;

public class CommonClassificationAdvice : IDraw {
  public bool Draw(PdfArgs args) {
    args.Layout.Feed(0.6 * args.ReferenceParagraphFeed);
    var advice = Catalog.GetString("All other substances of the database have been excluded on the basis of the NIR spectrum. The test result is only conclusive with Additional Tests which differentiate within the group.");

    if (!args.Layout.AddParagraph(advice)) {
      return false;
    }

    // The font is switched only after the advice has been drawn, so the advice uses the font that
    // was active before, and only the list is oblique.
    args.Layout.SetFont(PdfFontTypes.HELVETICA_OBLIQUE, args.ReferenceFontSize, PdfColors.Black);
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    args.Layout.Feed(0.6 * args.ReferenceParagraphFeed);
    if (!args.Layout.AddParagraph("*")) {
      return false;
    }

    // Names start at the tab indent plus twice the asterisk width. For example, an asterisk 3 wide
    // and a tab indent of 20 put the names at 26.
    var listOffset = args.Layout.MeasureString("*") * 2;

    args.Layout.XPosition = args.ReferenceTabIndent + listOffset;
    // An empty list joins to an empty string, and that string is still added as a paragraph.
    advice = string.Join("; ", args.Info.SubstanceNamesOfClassification.ToArray());
    if (!args.Layout.AddParagraph(advice)) {
      return false;
    }

    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    return true;
  }
}
