/*
 * Draws a fixed, untranslated German title over two centred lines at 14 points, with 10 units fed
 * before it and 22 after.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
    
public class DeChHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 14.0, PdfColors.Black);
        args.Layout.Feed(10.0);

        string text = "Prüfprotokoll zur Feststellung der Identität\nvon Ausgangsstoffen";

        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        args.Layout.Feed(22.0);
        return true;
    }
}
