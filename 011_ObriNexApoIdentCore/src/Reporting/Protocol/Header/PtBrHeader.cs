/*
 * Draws a fixed, untranslated Portuguese title centred at 14 points, with 10 units fed before it
 * and 5 after.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
    
public class PtBrHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 14.0, PdfColors.Black);
        args.Layout.Feed(10.0);

        string text = "Relatório do teste para verificação da identidade de IFAs e excipientes";

        args.Layout.AddParagraph(text, PdfTextAlignments.Center);
        args.Layout.Feed(5.0);

        return true;
    }
}
