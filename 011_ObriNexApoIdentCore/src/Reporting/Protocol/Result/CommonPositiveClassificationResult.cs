/*
 * Writes the NIR result block for a positive group classification. A bold "Result NIR:" label is
 * followed at the tab indent by a sentence that names the matched group. Drawing returns false on
 * the first paragraph that cannot be added.
 */
using Obrinex.ApoIdentCommon;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result
{
    public class CommonPositiveClassificationResult :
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

            // No font change happens here, so the sentence is written in the bold font set for the
            // label. The group name replaces {0} in the translated template.
            args.Layout.XPosition = args.ReferenceTabIndent;
            string result = string.Format(Catalog.GetString("The sample has been identified as a substance within the group {0}*."), args.Info.ClassificationName);
            if (!args.Layout.AddParagraph(result))
            {
                return false;
            }

            return true;
        }
    }
}
