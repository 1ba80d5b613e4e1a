/*
 * Draws the translated measurement report title centred in 14-point type, with 11 units fed before
 * it and 13 after.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Header;

using Obrinex.PdfLib;
using Obrinex.Unix;

public class CommonThirdPartyHeader : IDraw
{

    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA, 14.0, PdfColors.Black);


        args.Layout.Feed(11.0);
        args.Layout.AddParagraph(Catalog.GetString("NIR measurement report"), PdfTextAlignments.Center);
        args.Layout.Feed(13.0);

        return true;
    }
}
