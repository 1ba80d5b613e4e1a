/*
 * Draws a fixed German title at 13 points, followed by a 10-point legal citation split over two
 * centred paragraphs; the feeds between them are 20 and then 12 units. Nothing is fed before the
 * title or after the last citation line, and none of the text passes through Catalog.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
    
public class DeAtHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 13.0, PdfColors.Black);

        string text = "Prüfprotokoll zur Feststellung der Identität von Ausgangsstoffen";

        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        args.Layout.Feed(20.0);

        args.Layout.SetFont(PdfFontTypes.HELVETICA, 10.0, PdfColors.Black);

        text = "(§ 5 Abs. 3 und 4 Arzneibuchgesetz 2012 - ABG 2012 und";

        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        args.Layout.Feed(12.0);
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 10.0, PdfColors.Black);

        text = "§ 8 Abs. 2 Z 8 Apothekenbetriebsordnung 2005 - ABO 2005)";

        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        return true;
    }
}
