/*
 * Writes the NIR result block for a negative cannabis outcome. A bold "Result NIR:" label goes at
 * the left margin, then the fixed text "Implausible result" in regular weight at the tab indent.
 * If either paragraph cannot be added, drawing stops and the method returns false.
 */
using Obrinex.ApoIdentCommon;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result
{
    public class CommonNegativeCannabisResult :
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

            // The font goes back to regular before the message, because the label's bold is still
            // active at this point.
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
