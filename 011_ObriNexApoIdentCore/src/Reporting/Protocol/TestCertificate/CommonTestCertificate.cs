/*
 * Draws one line in Helvetica oblique at the reference tab indent, asking for a test certificate
 * to be attached, then feeds 40 units of space below it. Returns false only if that paragraph
 * cannot be added.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.TestCertificate
{
    public class CommonTestCertificate : IDraw
    {
        public bool Draw(PdfArgs args)
        {
            args.Layout.Feed(args.ReferenceParagraphFeed * 1.1);
            args.Layout.SetFont(PdfFontTypes.HELVETICA_OBLIQUE, args.ReferenceFontSize,
                                PdfColors.Black);

            args.Layout.XPosition = args.ReferenceTabIndent;
            if (!args.Layout.AddParagraph(Catalog.GetString("> Attach test certificate here or on the following page <")))
            {
                return false;
            }

            args.Layout.Feed(40.0);

            return true;
        }
    }
}
