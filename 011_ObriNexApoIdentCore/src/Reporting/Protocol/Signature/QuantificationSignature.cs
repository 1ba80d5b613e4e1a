/*
 * Draws two mirrored signature fields, captioned "Signature" on the left and "CoA" on the right.
 * Each field is a horizontal line with a framing rectangle and a centred caption below. The widths
 * are derived from the inner page width and fixed box sizes. Quantification analyses get 30 extra
 * units of space above the fields. The final feed moves past the last caption.
 */
using Obrinex.AnalysisModule;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Signature
{
    public class QuantificationSignature :
        IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(40);

            if (args.Info.AnalysisType == AnalysisType.Quantification)
            {
                // In total a quantification feeds 70 units here, and other analysis types feed 40.
                args.Layout.Feed(30);
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);

            const double x0 = 1;
            const double box_width = 80;
            const double subtitle_width = 50;
            // The page minus a 50-unit middle gap is halved, and the box width is taken off. For
            // example, an inner width of 500 gives (450 / 2) − 80 = 145 for the line and 225 for
            // x1.
            double line_width = (args.Layout.InnerPageWidth - subtitle_width) / 2 - box_width;
            double x1 = line_width + box_width;
            const double box_height = 80;
            // The rectangles start 60 units before the current Y (box height 80 minus 20), so they
            // surround the line drawn at YPosition.
            double y0 = args.Layout.YPosition - box_height + 20;

            // The left line starts half a box width in from x0. With x0 = 1 that is x = 41.
            args.Layout.XPosition = x0 + (box_width / 2);
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, line_width, 0.5))
            {
                return false;
            }

            // The rectangle gets x0 as its x value and x1 as its third argument.
            var rect = new PdfRect(x0, y0, x1, box_height);
            if (!args.Layout.AddRectangle(rect, 0.5, PdfColors.Black))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            if (!args.Layout.AddParagraph(Catalog.GetString("Signature"), line_width, PdfTextAlignments.Center))
            {
                return false;
            }

            // This mirrors the left line's start: with the numbers above, 500 − 40 − 145 − 1 =
            // 314.
            args.Layout.XPosition = args.Layout.InnerPageWidth - (box_width / 2) - line_width - x0;
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, line_width, 0.5))
            {
                return false;
            }

            // The right rectangle's x is InnerPageWidth − x0 − x1, which is 274 for an inner width
            // of 500.
            rect = new PdfRect(args.Layout.InnerPageWidth - x0 - x1, y0, x1, box_height);
            if (!args.Layout.AddRectangle(rect, 0.5, PdfColors.Black))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            if (!args.Layout.AddParagraph(Catalog.GetString("CoA"), line_width, PdfTextAlignments.Center))
            {
                return false;
            }

            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

            return true;
        }
    }
}
