/*
 * Draws decorative end caps for line annotations. The context is moved to the point and rotated by
 * angle in degrees, and the shape is built around the origin. It is then stroked once with the
 * caller's colour, width and dash. An unknown style throws NotSupportedException.
 */
using System;
using Xwt.Drawing;

namespace Obrinex.PlotEngine.Overlay
{
  public static class LineCap
  {
    public static void Draw (Context ctx, CapStyle style, double x, double y, double angle, double line_width)
    {
      ctx.Save();

      ctx.Translate (x, y);
      ctx.Rotate (angle);

      double scale;

      switch (style)
      {
        case CapStyle.ArrowAnchor:

          // Cap size grows with the square root of the line width: width 3 gives scale √0.9 ≈
          // 0.95, so the arrowhead is about 4.7 units long.
          scale = Math.Sqrt (line_width * 0.3);

          // The tip is at the origin and the head extends along negative y; each later outline is
          // a smaller one nested inside it.
          ctx.MoveTo (0, -5*scale);
          ctx.LineTo (-2*scale, -5*scale);
          ctx.LineTo (0.0, 0);
          ctx.LineTo (2*scale, -5*scale);
          ctx.LineTo (0, -4.5*scale);
          ctx.LineTo (-1.5*scale, -4.5*scale);
          ctx.LineTo (0, -0.5);
          ctx.LineTo (1.5*scale, -4.5*scale);

          ctx.LineTo (0, -4 * scale);
          ctx.LineTo (-1*scale, -4 * scale);
          ctx.LineTo (0, -1);
          ctx.LineTo (1 * scale, -4 * scale);

          ctx.LineTo (0, -3.5 * scale);
          ctx.LineTo (-0.5 * scale, -3.5 * scale);
          ctx.LineTo (0, -1.5);
          ctx.LineTo (0.5 * scale, -3.5 * scale);
          ctx.LineTo (0, -3.5 * scale);

          break;
        case CapStyle.DiamondAnchor:

          // The diamond is centred on the point rather than tipped at it.
          scale = Math.Sqrt (line_width * 0.5);

          ctx.MoveTo (0, -2 * scale);
          ctx.LineTo (-2 * scale, 0);
          ctx.LineTo (0, 2);
          ctx.LineTo (2 * scale, 0);

          ctx.LineTo (0, -1.5 * scale);
          ctx.LineTo (-1.5 * scale, 0);
          ctx.LineTo (0, 1.5);
          ctx.LineTo (1.5 * scale, 0);

          ctx.LineTo (0, -1 * scale);
          ctx.LineTo (-1 * scale, 0);
          ctx.LineTo (0, 1);
          ctx.LineTo (1 * scale, 0);

          ctx.LineTo (0, -0.5 * scale);
          ctx.LineTo (-0.5 * scale, 0);
          ctx.LineTo (0, 0.5);
          ctx.LineTo (0.5 * scale, 0);
          ctx.LineTo (0, -0.5 * scale);

          break;
        case CapStyle.RoundAnchor:

          scale = Math.Sqrt (line_width * 0.6);

          // Three concentric circles of radius 2, 1.5 and 1 times scale around the point.
          ctx.Arc (0, 0, 2 * scale, 0, 360);
          ctx.Arc (0, 0, 1.5 * scale, 0, 360);
          ctx.Arc (0, 0, 1 * scale, 0, 360);

          break;
        case CapStyle.SquareAnchor:

          scale = Math.Sqrt (line_width * 0.6);

          // Squares start at the point and extend along positive y, centred on the local y axis.
          ctx.Rectangle (-2 * scale, 0, 4 * scale, 4 * scale);
          ctx.Rectangle (-1.5 * scale, 0, 3 * scale, 3 * scale);
          ctx.Rectangle (-1 * scale, 0, 2 * scale, 2 * scale);

          break;
        default:
          throw new NotSupportedException ("Unknown cap style.");
      }

      ctx.Stroke();

      ctx.Restore();
    }
  }
}
