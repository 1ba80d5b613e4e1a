/*
 * Draws a two-signature release block with fixed German texts. The "Freigabe:" label is placed
 * right-aligned toward the page centre. Two equal-length signature lines follow, one at the left
 * margin and one at the right edge, each with a smaller centred caption. Both line widths come
 * from half the inner page width minus the label's width, so the layout depends on the font that
 * was set first.
 */
using Obrinex.PdfLib;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Signature
{
    public class DeDeSignature :
        IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(40);

            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);

            const string release = "Freigabe:";

            double release_width = args.Layout.MeasureString(release);
            // Each line takes half the page minus the label and 20 units. For example, an inner
            // width of 500 and a label width of 50 give 250 − 70 = 180.
            double rect_width = (args.Layout.InnerPageWidth / 2) - (release_width + 20);

            // This puts the label just left of where the right-hand line begins. With the numbers
            // above, x = 500 − 180 − 50 − 5 = 265.
            args.Layout.XPosition = args.Layout.InnerPageWidth - rect_width - release_width - 5;
            if (!args.Layout.AddParagraph(release))
            {
                return false;
            }

            args.Layout.Feed(args.ReferenceFontSize);

            args.Layout.XPosition = 0;
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, rect_width, 0.5))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            // The left caption is centred in the line's width, directly under the left line.
            if (!args.Layout.AddParagraph("Unterschrift des Prüfenden", rect_width, PdfTextAlignments.Center))
            {
                return false;
            }

            // The right line ends 1 unit inside the page. With a width of 180 it starts at x =
            // 319.
            args.Layout.XPosition = args.Layout.InnerPageWidth - rect_width - 1;
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, rect_width, 0.5))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            // The "\n" splits the caption over two lines. The final feed uses this paragraph's
            // bounding-box height, so the block is fully cleared.
            if (!args.Layout.AddParagraph("Datum / Unterschrift\nverantw. Apotheker bzw. berechtigte Person", rect_width, PdfTextAlignments.Center))
            {
                return false;
            }

            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

            return true;
        }
    }
}
