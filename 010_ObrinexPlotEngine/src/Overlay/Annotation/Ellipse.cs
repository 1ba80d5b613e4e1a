/*
 * Outlines the ellipse inscribed in the box from (X, Y) to (X + Width, Y + Height) in physical
 * coordinates, clipped to the plot area. Nothing is drawn when it is hidden or belongs to another
 * plot type.
 */
using System;
using Xwt.Drawing;
using Obrinex.Common;

namespace Obrinex.PlotEngine.Overlay.Annotation
{
  public class Ellipse : Rectangle
  {
    public Ellipse (IPlotEngine plot, double width, Obrinex.Common.Color color, Obrinex.Common.LineStyle line_style)
      : base (plot, width, color, line_style)
    {
      this.Type = AnnotationType.Ellipse;
    }

    public Ellipse(IPlotEngine plot, Annotation a)
      : base(plot, a)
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
      ctx.Rectangle (this.ClippingRegion);
      ctx.Clip();
      ctx.SetColor (Color.ToXwtColor());
      ctx.SetLineWidth (LineWidth);
      ctx.SetLineDash (0, Obrinex.Common.DrawingContext.GetDashing (LineStyle, LineWidth));

      double width = Math.Abs (xe - xs);
      double height = Math.Abs (ye - ys);
      double x = (xs + xe) / 2.0;
      double y = (ys + ye) / 2.0;
      // A zero side would make the scale below degenerate, so nothing is drawn and the outer Save
      // is undone.
      if (width == 0 || height == 0) { ctx.Restore(); return; }

      ctx.Save();
      // A circle of diameter 1 at the origin, scaled by the box size about its centre, becomes the
      // ellipse; a 100 by 40 box gives semi-axes 50 and 20.
      ctx.Translate (x, y);
      ctx.Scale (width, height);
      ctx.NewPath();
      ctx.Arc (0, 0, 0.5, 0, 360);
      // Restoring before Stroke keeps the scale from stretching the line width.
      ctx.Restore();
      ctx.Stroke();

      ctx.Restore();
    }
  }
}
