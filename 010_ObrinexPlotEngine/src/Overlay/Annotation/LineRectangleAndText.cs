/*
 * Defines three plot annotations (a straight line, an axis-aligned rectangle and a text label)
 * that the user places with the mouse. Each keeps its position and size in world coordinates and
 * converts them to pixels with the plot's physical-coordinate methods at draw time, so the
 * annotations stay attached to data as the view changes. For shapes, ButtonPressed sets the
 * anchor, Motion updates the extent, and ButtonReleased finishes the shape. Text is moved by
 * Motion and fixed in place by a single press.
 */
using System;
using Obrinex.Common;
using Xwt.Drawing;

namespace Obrinex.PlotEngine.Overlay.Annotation
{
    /// <summary>
    /// Kinds of annotation; Line, Rectangle and Text below each pass or set their own kind on the
    /// base class.
    /// </summary>
    public enum AnnotationType
    {
        Text,
        Line,
        Rectangle,
        Ellipse,
        Arrow,
        DoubleArrow,
    }


    /// <summary>
    /// A segment running from (X, Y) to (X + Width, Y + Height) in world coordinates; Width and
    /// Height may be negative.
    /// </summary>
    public class Line : Annotation
    {
        public Line(IPlotEngine   plot,
                    double        line_width,
                    Common.Color  color,
                    LineStyle     line_style)
        : base(plot, AnnotationType.Line)
        {
            // The line stays hidden until ButtonPressed sets its anchor, so a zero-length line is
            // never drawn before the first click.
            Visible     = false;
            Interactive = true;

            ColorArgb   = color.ToAgbr();
            LineWidth   = line_width;
            LineStyle   = line_style;
        }

        public Line(IPlotEngine plot, Annotation a) :
            base(plot, a)
        {
        }

        public override void Draw(Xwt.Drawing.Context ctx)
        {
            // Nothing is drawn when the annotation is hidden or its PlotTypeId differs from the
            // plot's current one.
            if (!Visible || PlotTypeId != plot.PlotTypeId)
            {
                return;
            }

            double xx1 =      plot.GetPhysicalXCoord(X,         check_crop: false);
            double yy1 =      plot.GetPhysicalYCoord(Y,         check_crop: false);
            double xx2 =      plot.GetPhysicalXCoord(X + Width, check_crop: false);
            double yy2 =      plot.GetPhysicalYCoord(Y + Height,check_crop: false);

            // Save and Restore bracket the colour, width, dash and clip changes so they do not
            // affect later drawing on the same context.
            ctx.Save();
            ctx.SetColor(Color.ToXwtColor());
            ctx.SetLineWidth(LineWidth);
            ctx.SetLineDash(0, DrawingContext.GetDashing(LineStyle, LineWidth));

            ctx.Rectangle(ClippingRegion);
            ctx.Clip();

            ctx.MoveTo(xx1, yy1);
            ctx.LineTo(xx2, yy2);

            ctx.Stroke();
            ctx.Restore();
        }

        public override void ButtonPressed(int x, int y, Gdk.ModifierType modifier)
        {
            // Pixel position becomes the world anchor, and the extent is reset so a fresh drag
            // starts from zero.
            X       = plot.GetWorldXCoord(x, check_crop: false);
            Y       = plot.GetWorldYCoord(y, check_crop: false);
            Width   = 0;
            Height  = 0;
            Visible = true;
        }

        public override void Motion(int x, int y, Gdk.ModifierType modifier)
        {
            // The extent is the world offset from the anchor to the pointer, so dragging left or
            // down gives a negative Width or Height.
            Width  = plot.GetWorldXCoord(x, check_crop: false) - X;
            Height = plot.GetWorldYCoord(y, check_crop: false) - Y;

            if ((modifier & Gdk.ModifierType.ShiftMask) != 0)
            {
                int x1 = plot.GetPhysicalXCoord(X, check_crop: false);
                int y1 = plot.GetPhysicalYCoord(Y, check_crop: false);

                int dx = Math.Abs(x - x1);
                int dy = Math.Abs(y - y1);

                // With Shift held, the angle snaps by comparing pixel offsets from the anchor. For
                // example, dx=50 and dy=20 (50 > 40) gives a horizontal line, while dx=30 and
                // dy=20 gives a diagonal. A tie such as dx=dy=10 falls through to the last branch.
                if (dx > dy && dx > 2 * dy)
                {
                    Height = 0;
                }
                else if (dx > dy)
                {
                    // The diagonal case converts a pixel offset of dx, taken in the current
                    // direction of Height, back to world units so both pixel extents match.
                    Height = Y - plot.GetWorldYCoord(y1 + Math.Sign(Height) * dx, check_crop: false);
                }
                else if (dy > dx && dy > 2 * dx)
                {
                    Width = 0;
                }
                else
                {
                    Width = plot.GetWorldXCoord(x1 + Math.Sign(Width) * dy, check_crop: false) - X;
                }
            }
        }

        /// <summary>
        /// The release point is applied as a final Motion, keeping Shift snapping, and then
        /// Interactive is cleared to end editing.
        /// </summary>
        public override void ButtonReleased(int x, int y, Gdk.ModifierType modifier)
        {
            Motion(x, y, modifier);
            Interactive = false;
        }
    }


    /// <summary>
    /// Reuses Line's anchor-and-extent model and its press and release handling, but strokes the
    /// enclosed box.
    /// </summary>
    public class Rectangle : Line
    {
        public Rectangle(IPlotEngine  plot,
                         double       width,
                         Common.Color color,
                         LineStyle    line_style)
        : base(plot, width, color, line_style)
        {
            // The base constructor tags the annotation as a Line, so the kind is overwritten here.
            Type        = AnnotationType.Rectangle;
        }

        public Rectangle(IPlotEngine plot, Annotation a) :
            base(plot, a)
        {
        }

        public override void Draw(Xwt.Drawing.Context ctx)
        {
            if (!Visible || PlotTypeId != plot.PlotTypeId)
            {
                return;
            }

            double xx1 =      plot.GetPhysicalXCoord(X,         check_crop: false);
            double yy1 =      plot.GetPhysicalYCoord(Y,         check_crop: false);
            double xx2 =      plot.GetPhysicalXCoord(X + Width, check_crop: false);
            double yy2 =      plot.GetPhysicalYCoord(Y + Height,check_crop: false);

            ctx.Save();
            ctx.SetColor(Color.ToXwtColor());
            ctx.SetLineWidth(LineWidth);
            ctx.SetLineDash(0, DrawingContext.GetDashing(LineStyle, LineWidth));

            ctx.Rectangle(ClippingRegion);
            ctx.Clip();

            // The corners are normalised to the top-left corner with positive width and height, so
            // a drag in any direction draws the same box.
            double x = Math.Min(xx1, xx2);
            double y = Math.Min(yy1, yy2);

            double dx = Math.Abs(xx2 - xx1);
            double dy = Math.Abs(yy2 - yy1);

            ctx.Rectangle(x, y, dx, dy);

            ctx.Stroke();
            ctx.Restore();
        }

        public override void Motion(int x, int y, Gdk.ModifierType modifier)
        {
            Width  = plot.GetWorldXCoord(x, check_crop: false) - X;
            Height = plot.GetWorldYCoord(y, check_crop: false) - Y;

            if ((modifier & Gdk.ModifierType.ShiftMask) != 0)
            {
                int x1 = plot.GetPhysicalXCoord(X, check_crop: false);
                int y1 = plot.GetPhysicalYCoord(Y, check_crop: false);

                int dx = Math.Abs(x - x1);
                int dy = Math.Abs(y - y1);

                // With Shift held, the larger pixel extent is copied onto the other axis, making a
                // square. For example, dx=40 and dy=15 sets the vertical extent to 40 pixels.
                if (dx > dy)
                {
                    Height = Y - plot.GetWorldYCoord(y1 + Math.Sign(Height) * dx, check_crop: false);
                }
                else
                {
                    Width = plot.GetWorldXCoord(x1 + Math.Sign(Width) * dy, check_crop: false) - X;
                }
            }
        }
    }


    /// <summary>
    /// A text label anchored at world point (X, Y), drawn with the stored font and colour.
    /// </summary>
    public class Text : Annotation
    {
        public Text(IPlotEngine  plot,
                    String       text,
                    Common.Font  font,
                    Common.Color color)
        : base(plot, AnnotationType.Text)
        {
            this.Text       = text;
            FontFamily      = font.Family;
            FontSize        = font.Size;
            FontStyle       = font.Style;
            ColorArgb       = color.ToAgbr();
            // Unlike Line, the text is visible at once, so it follows the pointer through Motion
            // before it is placed.
            Interactive     = true;
            Visible         = true;
        }

        public Text (IPlotEngine plot, String text) :
            this (plot, text, Common.Font.FromName("arial 12"), Common.Color.BLACK)
        {
        }

        public Text(IPlotEngine plot, Annotation a) :
            base(plot, a)
        {
        }

        public override void Draw(Xwt.Drawing.Context ctx)
        {
            if (!Visible || PlotTypeId != plot.PlotTypeId)
            {
                return;
            }

            // The world anchor becomes the layout's pixel origin; no size is stored for text.
            Xwt.Point pos = new Xwt.Point(
                plot.GetPhysicalXCoord(X, check_crop: false),
                plot.GetPhysicalYCoord(Y, check_crop: false));

            ctx.Save();
            ctx.SetColor(Color.ToXwtColor());
            ctx.Rectangle(ClippingRegion);
            ctx.Clip();

            var layout = new Xwt.Drawing.TextLayout()
            {
                Font          = Font.ToXwtFont(),
                Text          = this.Text
            };

            ctx.DrawTextLayout(layout, pos);
            ctx.Restore();
        }

        public override void Motion(int x, int y, Gdk.ModifierType modifier)
        {
            X = plot.GetWorldXCoord(x, check_crop: false);
            Y = plot.GetWorldYCoord(y, check_crop: false);
        }

        /// <summary>
        /// One press fixes the label's position and clears Interactive, so text has no drag phase.
        /// </summary>
        public override void ButtonPressed(int x, int y, Gdk.ModifierType modifier)
        {
            X = plot.GetWorldXCoord(x, check_crop: false);
            Y = plot.GetWorldYCoord(y, check_crop: false);
            Interactive = false;
        }
    }
}
