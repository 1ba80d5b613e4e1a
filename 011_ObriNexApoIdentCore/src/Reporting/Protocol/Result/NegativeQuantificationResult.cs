/*
 * Writes the NIR result block for a negative quantification. A bold "Result NIR:" label goes at
 * the left margin, then the fixed text "Implausible result" in regular weight at the tab indent. A
 * failed paragraph add returns false right away.
 */
using Obrinex.ApoIdentCommon;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result
{
    public class NegativeQuantificationResult :
        IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(args.ReferenceParagraphFeed);

            args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize, PdfColors.Black);

            args.Layout.XPosition = 0;
            if (!args.Layout.AddParagraph(Catalog.GetString("Result NIR:")))
            {
                return false;
            }

            // The font switches back to regular so the message does not keep the label's bold.
            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
            args.Layout.XPosition = args.ReferenceTabIndent;
            string tmp = Catalog.GetString("Implausible result");
            if (!args.Layout.AddParagraph(tmp))
            {
                return false;
            }

            return true;
        }
    }
}
