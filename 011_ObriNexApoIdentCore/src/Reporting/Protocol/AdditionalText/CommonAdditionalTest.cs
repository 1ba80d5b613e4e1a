using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.AdditionalText;

public class CommonAdditionalTest : IDraw {
  public bool Draw(PdfArgs args) {
    args.Layout.Feed(args.ReferenceParagraphFeed * 1.5);
    args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize,
      PdfColors.Black);

    // The label and the test text share a starting height; the text is drawn beside the label by
    // jumping back to this Y.
    double intoTextHeight = args.Layout.YPosition;
    double fromTextHeight = 0;

    // write paragraph "Aditional test, method and results"
    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph(SubstanceTestType(args.Info))) {
      return false;
    }

    // On page 1 of a two-page report only the label and a pointer are written; the details go on
    // page 2.
    if (args.State.CurrentPage == 1 &&
        args.State.IsSet(PdfCreationStates.CreateTwoPages)) {
      // write "see page 2"
      args.Layout.XPosition = args.ReferenceTabIndent;
      if (!args.Layout.AddParagraph(Catalog.GetString("See page 2"))) {
        return false;
      }

      // to get the next feed automatically correctly calculated
      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
        args.ReferenceLineDistance);

      return true;
    }

    // to get the next feed automatically correctly calculated
    if (args.Info.AnalysisType != AnalysisType.Quantification) {
      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
        args.ReferenceLineDistance);
      if (!args.Layout.AddParagraph(Catalog.GetString("(method and results)"))) {
        return false;
      }

      // to get the next feed automatically correctly calculated
      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
        args.ReferenceLineDistance);
    }

    // Records where the label column ends, so that Y can be restored if the text column turns out
    // shorter.
    fromTextHeight = args.Layout.YPosition;

    // go to start position for second text part (either testresult or empty lines)
    args.Layout.YPosition = intoTextHeight;
    args.Layout.XPosition = args.ReferenceTabIndent;

    if (!string.IsNullOrEmpty(args.Info.AdditionalTest)) {
      var text = args.Info.AdditionalTest;
      if (args.Info.AnalysisType == AnalysisType.Quantification) {
        // For quantification, the text passes through ProtocolSize.CheckAdditionalTestSize at this
        // font size before it is printed.
        text = ProtocolSize.CheckAdditionalTestSize(text, args.ReferenceFontSize).Text;
      }
      if (!args.Layout.AddParagraph(text)) {
        return false;
      }

      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
        args.ReferenceLineDistance);

    } else {
      var lineDistFromRightMargin = args.Layout.InnerPageWidth -
        args.Layout.XPosition;

      // With no test text, blank lines are drawn to write on by hand: 3 when measurable, otherwise
      // 15, each 15 apart.
      var linecount = args.Info.IsMeasurable ? 3 : 15;
      for (var i = 0; i < linecount; i++) {
        args.Layout.Feed(15);
        if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout
            .YPosition, lineDistFromRightMargin, 0.5)) {
          return false;
        }
      }
    }

    // go to right part: overflow error, so now set right position correctly
    if (args.Layout.YPosition < fromTextHeight) {
      args.Layout.YPosition = fromTextHeight;
    }

    return true;
  }

  /// <summary>
  /// Returns either a header for a AdditionalTest or DocumenationTest.
  /// </summary>
  /// <param name="info">The report info to get the information</param>
  /// <returns>Returns the fitting text.</returns>
  protected string SubstanceTestType(ReportInfo info) {
    if (info.AnalysisType == AnalysisType.Quantification) {
      return Catalog.GetString("Documentation:");
    } else if (info.IsMeasurable && info.IsMatch) {
      return info.ClassificationType == ClassificationType.Identified
        ? Catalog.GetString("Additional test:")
        : Catalog.GetString("Complementary test:");
    } else {
      return Catalog.GetString("Identity tests:");
    }
  }
}
