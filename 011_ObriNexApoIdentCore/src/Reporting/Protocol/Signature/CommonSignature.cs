/*
 * Draws a single approval block. An "Approved:" label sits at the left margin. Below it, a
 * 150-unit signature line at the tab indent carries the caption "Signature" centred underneath in
 * a smaller font. The layout then feeds past the caption, so the next block starts below it.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Signature
{
    public class CommonSignature :
        IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(40);

            args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
            args.Layout.XPosition = 0;
            if (!args.Layout.AddParagraph(Catalog.GetString("Approved:")))
            {
                return false;
            }

            // Feeding by one font size leaves room below the label before the signature line is
            // drawn.
            args.Layout.Feed(args.ReferenceFontSize);

            double rect_width = 150;

            args.Layout.XPosition = args.ReferenceTabIndent;
            if (!args.Layout.AddHorizontalLine(args.Layout.XPosition, args.Layout.YPosition, rect_width, 0.5))
            {
                return false;
            }

            args.Layout.SetFont(PdfFontTypes.HELVETICA, 0.8 * args.ReferenceFontSize, PdfColors.Black);
            // The caption uses 80% of the reference size (8 for a size of 10). It is centred in
            // the same 150-unit width as the line, so it sits beneath it.
            if (!args.Layout.AddParagraph(Catalog.GetString("Signature"), 150, PdfTextAlignments.Center))
            {
                return false;
            }

            args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

            return true;
        }
    }
}
