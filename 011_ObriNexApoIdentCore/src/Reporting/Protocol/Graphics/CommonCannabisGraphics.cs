/*
 * Initialises the shared DetailPlot with this report's info, then draws the absorbance plot
 * centred on the page at half the inner width.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Graphics;

using Obrinex.Common;
using Obrinex.PdfLib;

using ReportInfo = Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo;

public class CommonCannabisGraphics : IDraw
{
    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(5.0);
        int width = (int)args.Layout.InnerPageWidth;
        int height = (int)(0.8 * width);
        double imgWidth = args.Layout.InnerPageWidth / 2.0;

        ReportInfo.DetailPlot.Init(args.Info);

        // The bitmap is rendered at the inner width by 0.8 of it. For example, a 500-wide page
        // gives a 500 by 400 bitmap, scaled to 250 wide and placed at X 125. If AddBitmap returns
        // false the method ends; otherwise Y moves past the image plus 5.
        PdfPoint ulGraphic = new PdfPoint(0.5 * imgWidth, args.Layout.YPosition);
        Bitmap absorptionPlot = ReportInfo.DetailPlot.GetAbsorbancePlot(width, height);

        if (!args.Layout.AddBitmap(absorptionPlot, ulGraphic, PdfBitmapScales.X, imgWidth))
        {
            return false;
        }

        args.Layout.Feed(5.0 + args.Layout.ImageBoundingBox.Height);

        return true;
    }
}
