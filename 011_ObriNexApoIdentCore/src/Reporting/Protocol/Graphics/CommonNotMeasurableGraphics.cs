/*
 * Adds the reference paragraph gap and, only when the report is not measurable, a 0.5-thick
 * horizontal rule across the full inner width at the new Y.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Graphics;

using Obrinex.PdfLib;
    
public class CommonNotMeasurableGraphics : IDraw
{
    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(args.ReferenceParagraphFeed);

        if (! args.Info.IsMeasurable)
        {
            if (! args.Layout.AddHorizontalLine(0.0, args.Layout.YPosition, args.Layout.InnerPageWidth, 0.5))
            {
                return false;
            }
        }

        return true;
    }
}
