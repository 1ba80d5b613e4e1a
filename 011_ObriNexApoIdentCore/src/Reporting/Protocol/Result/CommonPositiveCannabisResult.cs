/*
 * Writes the NIR result block for a positive cannabis identification. A bold "Result NIR:" label
 * goes at the left margin. The substance text, built from the classification name and the cannabis
 * classification, follows in regular weight at the tab indent. Drawing stops with false as soon as
 * a paragraph cannot be added.
 */
using Obrinex.ApoIdentCommon;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result
{
    public class CommonPositiveCannabisResult :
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

            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
            args.Layout.XPosition = args.ReferenceTabIndent;

            string identified_substance = GetSubstanceName(args);

            if (!args.Layout.AddParagraph(identified_substance))
            {
                return false;
            }

            return true;
        }

        private string GetSubstanceName(PdfArgs args)
        {
            // The two values are joined with a comma and a space. For example, "A" and "B" give
            // "A, B".
            string text = args.Info.ClassificationName + ", " + args.Info.CannabisClassification;
            return text;
        }
    }
}
