/*
 * Draws the NIR result block: a bold label at X 0, then each report result's display text at the
 * tab indent in regular type, one row per result. An 0.8-size note on the ± value follows.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result;

using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.PdfLib;
using Obrinex.Unix;

public class PositiveQuantificationResult : IDraw
{
    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(args.ReferenceParagraphFeed);

        args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize, PdfColors.Black);
        args.Layout.XPosition = 0.0;

        string text = Catalog.GetString("Result NIR:");
    
        if (!args.Layout.AddParagraph(text))
        {
            return false;
        }

        // The first result shares the label's row. A feed follows each result, so the next result
        // and the note start on new rows.
        foreach (PlsnReportResult result in args.Info.QuantificationResult.ReportResults) 
        {
            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
            args.Layout.XPosition = args.ReferenceTabIndent;

            string value = result.DisplayResult;

            if (!args.Layout.AddParagraph(value))
            {
                return false;
            }

            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);
        }

        // The note is drawn where X was left, which is the tab indent when at least one result was
        // drawn.
        args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize * 0.8, PdfColors.Black);

        text = Catalog.GetString(
            "The reported value represents the measured API concentration. The ± " +
            "value represents the standard error of prediction (SEP), estimated from the " +
            "statistical parameters obtained during method validation.");

        if (!args.Layout.AddParagraph(text))
        {
            return false;
        }

        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

        return true;
    }

}
