/*
 * Draws the absorbance and back-projection plots side by side after initialising the shared
 * DetailPlot. Each bitmap is rendered at the inner width by 0.8 of it and scaled to half the inner
 * width, less a 1-unit margin on each side. Both images use the same Y, so their tops line up.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Graphics;

using Obrinex.Common;
using Obrinex.PdfLib;

using ReportInfo = Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo;

public class CommonPcaGraphics : IDraw
{
    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(5.0);
        double imgMargin = 1.0;
        int width = (int)args.Layout.InnerPageWidth;
        int height = (int)(0.8 * width);
        // For example, an inner width of 500 gives 248 per image, placed at X 1 and X 251.
        double imgWidth = args.Layout.InnerPageWidth / 2.0 - 2.0 * imgMargin;

        ReportInfo.DetailPlot.Init(args.Info);

        PdfPoint ulGraphic = new PdfPoint(imgMargin, args.Layout.YPosition);
        Bitmap absorptionPlot = ReportInfo.DetailPlot.GetAbsorbancePlot(width, height);

        if (!args.Layout.AddBitmap(absorptionPlot, ulGraphic, PdfBitmapScales.X, imgWidth))
        {
            return false;
        }

        PdfPoint ulGraphic2 = new PdfPoint(args.Layout.InnerPageWidth / 2.0 + imgMargin, args.Layout.YPosition);
        Bitmap backProjectionPlot = ReportInfo.DetailPlot.GetBackProjectionPlot(width, height);

        if (!args.Layout.AddBitmap(backProjectionPlot, ulGraphic2, PdfBitmapScales.X, imgWidth))
        {
            return false;
        }

        // The feed uses the bounding box of the last image added, which is the back-projection
        // plot.
        args.Layout.Feed(5.0 + args.Layout.ImageBoundingBox.Height);

        return true;
    }
}
