/*
 * Draws a single signature line with a German date and signature caption at the right side of the
 * page. The line is the same length as the right-hand line of the two-signature release block, but
 * no "Freigabe:" label is drawn. The layout then feeds past the caption.
 */
using Obrinex.PdfLib;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Signature
{
    public class DeDeThirdPartySignature :
        IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(40);

            const string release = "Freigabe:";

            // The label is only measured to size the line. It is measured in whatever font is
            // active on entry, because no font is set before this point.
            double release_width = args.Layout.MeasureString(release);
            double rect_width = (args.Layout.InnerPageWidth / 2) - (release_width + 20);

            // Feeding by twice the font size leaves the vertical space the label row would have
            // taken.
            args.Layout.Feed(args.ReferenceFontSize + args.ReferenceFontSize);

            // With an inner width of 500 and a line width of 180, the line starts at x = 319 and
            // ends 1 unit inside the right edge.
            args.Layout.XPosition = args.Layout.InnerPageWidth - rect_width - 1;
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, rect_width, 0.5))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            if (!args.Layout.AddParagraph("Datum / Unterschrift des Prüfenden", rect_width, PdfTextAlignments.Center))
            {
                return false;
            }

            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

            return true;
        }
    }
}
