/*
 * Draws a fixed, untranslated German two-line title with its legal reference, centred at 14
 * points, with no feed before it and 22 units after.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
    
public class DeDeHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 14.0, PdfColors.Black);
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 14.0, PdfColors.Black);
        string text = "Prüfprotokoll zur Feststellung der Identität\n von Ausgangsstoffen (§§ 6,11 ApBetrO)";
        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        args.Layout.Feed(22.0);
        return true;
    }
}
