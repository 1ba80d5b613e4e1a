/*
 * Draws the quantitative analysis row and its footnote. Draw feeds past the previous row and
 * writes the label at X 0. DrawPositiveCannabisResult then lays out two results and their sigma
 * notes as one run of text on that row. A smaller footnote below states the statistical percentage
 * and the sigma count.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Rating;

using System.Linq;

using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.PdfLib;
using Obrinex.Unix;
    
public class CommonQuantificationRating : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height);
        // Feeds past the last paragraph, then adds 0.6 of the paragraph gap.
        args.Layout.Feed(0.6 * args.ReferenceParagraphFeed);

       
        args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
   

        args.Layout.XPosition = 0.0;

        string text = Catalog.GetString("Quantitive analysis*:");

        if (!args.Layout.AddParagraph(text))
        {
            return false;
        }

        this.DrawPositiveCannabisResult(args);


        args.Layout.XPosition = args.ReferenceTabIndent;

        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance + 2.0);

        // The footnote uses 0.65 of the reference size and starts two units further down than a
        // normal row.
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.65 * args.ReferenceFontSize, PdfColors.Black);

        text = string.Format(Catalog.GetString("* {0}% of the measured values fall within the specified interval of {1} sigma. The determined values may deviate from the analysis certificate and do not replace it. The sample is subject to, among other things, natural fluctuations."), args.Info.QuantificationResult.StandardStatisticalPercentage, args.Info.QuantificationResult.NumberOfSigma);
        
        if (!args.Layout.AddParagraph(text))
        {
            return false;
        }
        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

        return true;
    }

    private bool DrawPositiveCannabisResult(PdfArgs args)
    {

        // Single throws if no result, or more than one, has model Id PLSM_002. The PLSM_001 lookup
        // runs only after the first pieces are drawn, so a missing second model fails partway
        // through the row.
        PlsnReportResult result_THC = args.Info.QuantificationResult.ReportResults.Single(e => e.PlsnModelData.Id == "PLSM_002");

        args.Layout.XPosition = args.ReferenceTabIndent;
        args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize, PdfColors.Black);

        // Each piece is measured in the font it will be drawn in, and XPosition then moves by that
        // width. For example, a piece 30 wide drawn at tab indent 100 puts the next piece at 130.
        // The trailing spaces, including five after the first sigma note, set the gaps.
        string value = result_THC.DisplayResult + " ";
        double vspan = args.Layout.MeasureString(value);

    
        if (!args.Layout.AddParagraph(value))
        {
            return false;
        }

        args.Layout.XPosition += vspan;
        args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize * 0.8, PdfColors.Black);

        value = "(" + args.Info.QuantificationResult.NumberOfSigma + " sigma)     ";

        vspan = args.Layout.MeasureString(value);

        if (!args.Layout.AddParagraph(value))
        {
            return false;
        }

        PlsnReportResult result_CBD = args.Info.QuantificationResult.ReportResults.Single(e => e.PlsnModelData.Id == "PLSM_001");

        args.Layout.XPosition += vspan;
        args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize, PdfColors.Black);

        value = result_CBD.DisplayResult + " ";

        vspan = args.Layout.MeasureString(value);

        if (!args.Layout.AddParagraph(value))
        {
            return false;
        }


        args.Layout.XPosition += vspan;
        args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize * 0.8, PdfColors.Black);

        value = "(" + args.Info.QuantificationResult.NumberOfSigma + " sigma)";

        vspan = args.Layout.MeasureString(value);

        if (!args.Layout.AddParagraph(value))
        {
            return false;
        }

        return true;
    }

}
