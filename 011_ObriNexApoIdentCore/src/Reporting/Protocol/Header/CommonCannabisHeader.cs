/*
 * Draws the centred, 13-point, translated title for the THC and CBD report, with 11 units fed
 * above it and 5 below.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
using Obrinex.Unix;
    
public class CommonCannabisHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 13.0, PdfColors.Black);
        args.Layout.Feed(11.0);
        args.Layout.AddParagraph(Catalog.GetString("NIR test report for the quantitative determination of THC and CBD"), PdfTextAlignments.Center);
        args.Layout.Feed(5.0);

        return true;
    }
}
