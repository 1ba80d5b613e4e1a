/*
 * Writes the NIR result block for a positive single-substance identification. The bold label
 * "Result NIR:" is followed on the same line by an underlined "OK". A regular-weight sentence
 * follows at the tab indent, with the classification name below it. The layout cursor (position
 * and last paragraph bounding box) is shared state, so each step depends on the one before.
 * Drawing returns false at the first failed add.
 */
using Obrinex.ApoIdentCommon;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Result
{
    public class CommonPositiveSingleResult :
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

            // the label and the result are on the same line separated by a tabulator
            double result_label_width = args.Layout.MeasureString(Catalog.GetString("Result NIR:"));
            // "OK" starts 10 units past the label's width. For example, a label width of 60 gives
            // x = 70.
            args.Layout.XPosition = result_label_width + 10;
            string result = Catalog.GetString("OK");
            if (!args.Layout.AddParagraph(result))
            {
                return false;
            }

            // underline the result
            result = Catalog.GetString("OK");
            double text_width = args.Layout.MeasureString(result);
            // The underline is as long as the measured "OK" and 0.5 thick. It is placed 2 units
            // beyond the bounding-box height of the paragraph just added.
            if (!args.Layout.AddHorizontalLine(
                args.Layout.XPosition, args.Layout.YPosition + args.Layout.ParagraphBoundingBox.Height + 2, text_width, 0.5 /* line width */))
            {
                return false;
            }
            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);

            args.Layout.XPosition = args.ReferenceTabIndent;
            result = Catalog.GetString("The sample has been identified as:");
            if (!args.Layout.AddParagraph(result))
            {
                return false;
            }

            // The first feed clears the sentence. The 0.6 × paragraph feed then adds a smaller
            // gap, which is 6 when the feed is 10.
            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height);

            args.Layout.Feed(0.6 * args.ReferenceParagraphFeed);

            // The tab indent from above still applies, so the name sits under the sentence.
            if (!args.Layout.AddParagraph(args.Info.ClassificationName))
            {
                return false;
            }

            return true;
        }
    }
}
