/*
 * Arrow and DoubleArrow draw a straight segment from (X, Y) to (X + Width, Y + Height), converted
 * to physical coordinates and clipped to the plot area. They add a LineCap shape at the start
 * point, or at both ends for DoubleArrow. Both skip drawing when hidden or when built for another
 * plot type.
 */
using System;
using Xwt.Drawing;
using Obrinex.Common;

namespace Obrinex.PlotEngine.Overlay.Annotation
{
  public class Arrow : Line
  {
    public Arrow (IPlotEngine plot, double width, Obrinex.Common.Color color, Obrinex.Common.LineStyle line_style,
                  CapStyle cap_style)
      : base (plot, width, color, line_style)
    {
      this.CapStyle = cap_style;
      this.Type = AnnotationType.Arrow;
    }

    /// <summary>
    /// Copy constructor used by Annotation.Deserialize; Type and CapStyle come from a.
    /// </summary>
    public Arrow (IPlotEngine plot, Annotation a)
      : base (plot, a)
    {
    }

    public override void Draw (Context ctx)
    {
      if ((!this.Visible) || (this.PlotTypeId != plot.PlotTypeId))
        return;

      double xs = plot.GetPhysicalXCoord (this.X, false);
      double ys = plot.GetPhysicalYCoord (this.Y, false);
      double xe = plot.GetPhysicalXCoord (this.X + this.Width, false);
      double ye = plot.GetPhysicalYCoord (this.Y + this.Height, false);

      // Save and Restore bracket the colour, dash and clip changes so they don't carry over to
      // later drawing on ctx.
      ctx.Save();
      ctx.SetColor (Color.ToXwtColor());
      ctx.SetLineWidth (LineWidth);
      ctx.SetLineDash (0, Obrinex.Common.DrawingContext.GetDashing (this.LineStyle, LineWidth));
      ctx.Rectangle (this.ClippingRegion);
      ctx.Clip();
      ctx.MoveTo (xs, ys);
      ctx.LineTo (xe, ye);
      ctx.Stroke();

      // Direction in degrees plus 90 turns the cap's local negative y axis onto the segment: a
      // rightward segment gives atan2 0 and angle 90, so the arrowhead's body lies along the line
      // and its tip sits on the start point.
      double angle = Math.Atan2 (ye - ys, xe - xs) * 180 / Math.PI + 90;

      // Only the start point gets a cap here.
      LineCap.Draw (ctx, this.CapStyle, xs, ys, angle, LineWidth);
      ctx.Restore();
    }
  }

  public class DoubleArrow : Arrow
  {
    public DoubleArrow (IPlotEngine plot, double width, Obrinex.Common.Color color, Obrinex.Common.LineStyle line_style,
                        CapStyle cap_style)
      : base (plot, width, color, line_style, cap_style)
    {
      this.Type = AnnotationType.DoubleArrow;
    }

    public DoubleArrow (IPlotEngine plot, Annotation a)
      : base (plot, a)
    {
    }

    public override void Draw (Context ctx)
    {
      if ((!this.Visible) || (this.PlotTypeId != plot.PlotTypeId))
        return;

      double xs = plot.GetPhysicalXCoord (this.X, false);
      double ys = plot.GetPhysicalYCoord (this.Y, false);
      double xe = plot.GetPhysicalXCoord (this.X + this.Width, false);
      double ye = plot.GetPhysicalYCoord (this.Y + this.Height, false);

      ctx.Save();
      ctx.SetColor (Color.ToXwtColor());
      ctx.SetLineWidth (LineWidth);
      ctx.SetLineDash (0, Obrinex.Common.DrawingContext.GetDashing (this.LineStyle, LineWidth));
      ctx.Rectangle (this.ClippingRegion);
      ctx.Clip();
      ctx.MoveTo (xs, ys);
      ctx.LineTo (xe, ye);
      ctx.Stroke();

      double angle = Math.Atan2 (ye - ys, xe - xs) * 180 / Math.PI + 90;

      LineCap.Draw (ctx, this.CapStyle, xs, ys, angle, LineWidth);
      // The end cap uses the opposite direction so it also points away from the segment.
      LineCap.Draw (ctx, this.CapStyle, xe, ye, angle + 180, LineWidth);

      ctx.Restore();
    }
  }
}
