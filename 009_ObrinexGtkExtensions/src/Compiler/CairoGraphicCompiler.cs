/*
 * Turns the abstract drawing calls of GenericGraphicCompiler into operations on one Cairo context,
 * and lays out text with a Pango layout created on that context. Shape methods only add to the
 * current path. Nothing is painted until Stroke or Fill, or their preserve forms, is called, and
 * SetClip clips to that same path. Stroke and fill colors have their alpha multiplied by the top
 * of the inherited alpha stack, so a PushAlpha before SetStroke or SetFill fades whatever is drawn
 * afterwards. Text is measured on a throwaway one-pixel surface, so measuring never depends on the
 * bound context or its transform.
 */
namespace Obrinex.GtkExtensions.Compiler
{
  using System;
  using System.Collections.Generic;
  using Cairo;
  using Pango;
  using Color = Cairo.Color;
  using Context = Cairo.Context;
  using Rectangle = Cairo.Rectangle;

  /// <summary>
  /// Cairo graphic compiler specialization.
  /// </summary>
  public sealed class CairoGraphicCompiler : GenericGraphicCompiler
  {
    #region constants

    /// <summary>
    /// Dpi setting for cairo rendering engine.
    /// All other dpis are scaled to the Dpi value.
    /// </summary>
    public const double DPI = 72.0;

    /// <summary>
    /// Pango sizes and layout extents are in Pango units, 1024 to one device unit. For example, a
    /// font size of 12 becomes 12288, and a measured width of 51200 units becomes 50.0.
    /// </summary>
    private const double SCALE_FACTOR = 1024.0;

    #endregion constants

    #region public properties

    /// <summary>
    /// The 2D Cairo rendering context.
    /// </summary>
    public Context Context { get; set; }

    /// <summary>
    /// The pango layout.
    /// </summary>
    private Layout PangoLayout { get; set; }

    #endregion public properties

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="CairoGraphicCompiler"/> class.
    /// </summary>
    /// <param name="context">Context.</param>
    public CairoGraphicCompiler(Context context)
    {
      this.Context = context;
      // The stack starts empty, and PeekAlpha then returns 1.0, so colors keep their own alpha
      // until something is pushed.
      this.StackAlpha = new Stack<double>();
      // The layout is created once and reused by every DrawText call. Its font description is
      // changed in place on each call, so settings carry over from one text to the next.
      this.PangoLayout = Pango.CairoHelper.CreateLayout(context);
      this.PangoLayout.FontDescription = new Pango.FontDescription();

      this.ReferenceDpi = DPI;
    }

    #endregion constructors

    #region methods

    /// <inheritdoc/>
    public override void Dispose()
    {
      // Disposing the compiler disposes both the context and its target surface. The surface
      // therefore cannot be used after the compiler is disposed.
      this.Context.GetTarget().Dispose();
      this.Context.Dispose();
    }

    /// <inheritdoc/>
    public override void SetTranslateTransform(GraphicsTranslate translate)
    {
      this.Context.Translate(translate.XOffset, translate.YOffset);
    }

    /// <inheritdoc/>
    public override void SetRotateTransform(GraphicsRotate rotate)
    {
      // Converts degrees to the radians Cairo expects, for example 90 becomes 0.5π.
      this.Context.Rotate((rotate.AngleDegree / 180.0) * Math.PI);
    }

    /// <inheritdoc/>
    public override void SetScaleTransform(GraphicsScale scale)
    {
      this.Context.Scale(scale.XScale, scale.YScale);
    }

    /// <inheritdoc/>
    public override void Clip()
    {
      this.Context.Clip();
    }

    /// <inheritdoc/>
    public override void SaveContext()
    {
      this.Context.Save();
    }

    /// <inheritdoc/>
    public override void RestoreContext()
    {
      this.Context.Restore();
    }

    /// <inheritdoc/>
    public override void SetStroke(GraphicsPen pen)
    {
      this.Context.LineWidth = pen.LineWidth;
      // For example, a pen alpha of 0.5 under a pushed alpha of 0.4 draws with an alpha of 0.2.
      double alpha = this.PeekAlpha() * pen.Color.A;
      Color new_color = new Color(pen.Color.R, pen.Color.G, pen.Color.B, alpha);
      this.Context.SetSourceColor(new_color);
    }

    /// <inheritdoc/>
    public override void SetFill(GraphicsBrush brush)
    {
      // A brush of any other type leaves the current source unchanged.
      if (brush is GraphicsSolidColorBrush solid_color_brush)
      {
        double alpha = this.PeekAlpha() * solid_color_brush.Color.A;
        Color new_color = new Color(solid_color_brush.Color.R, solid_color_brush.Color.G, solid_color_brush.Color.B, alpha);
        this.Context.SetSourceColor(new_color);
      }
      else if (brush is GraphicsLinearGradientenBrush linear_brush)
      {
        // Start and End are fractions of the bounding box. With X = 10, Width = 200, Start.X = 0
        // and End.X = 1, the gradient runs from x = 10 to x = 210.
        using (LinearGradient pattern = new LinearGradient(
                  linear_brush.BoundingBox.X + linear_brush.BoundingBox.Width * linear_brush.Start.X,
                  linear_brush.BoundingBox.Y + linear_brush.BoundingBox.Height * linear_brush.Start.Y,
                  linear_brush.BoundingBox.X + linear_brush.BoundingBox.Width * linear_brush.End.X,
                  linear_brush.BoundingBox.Y + linear_brush.BoundingBox.Height * linear_brush.End.Y))
        {
          double alpha0 = this.PeekAlpha() * linear_brush.ColorStop1.Color.A;
          Color new_color0 = new Color(linear_brush.ColorStop1.Color.R, linear_brush.ColorStop1.Color.G, linear_brush.ColorStop1.Color.B, alpha0);
          pattern.AddColorStop(linear_brush.ColorStop1.Offset, new_color0);

          double alpha1 = this.PeekAlpha() * linear_brush.ColorStop2.Color.A;
          Color new_color1 = new Color(linear_brush.ColorStop2.Color.R, linear_brush.ColorStop2.Color.G, linear_brush.ColorStop2.Color.B, alpha1);
          pattern.AddColorStop(linear_brush.ColorStop2.Offset, new_color1);

          this.Context.SetSource(pattern);
        }
      }
      else if (brush is GraphicsRadialGradientenBrush radial_brush)
      {
        // center of radial gradient
        double cx = radial_brush.BoundingBox.X + 0.5 * radial_brush.BoundingBox.Width;
        double cy = radial_brush.BoundingBox.Y + 0.5 * radial_brush.BoundingBox.Height;

        // the scale factor is needed to produce ellipses
        // (otherwise the gradient is always round)
        double r0 = 0.5 * radial_brush.Radius1;
        double r1 = 0.5 * radial_brush.Radius2;
        double sx = 1.0;
        double sy = 1.0;
        if (radial_brush.BoundingBox.Width > radial_brush.BoundingBox.Height)
        {
          r0 *= radial_brush.BoundingBox.Width;
          r1 *= radial_brush.BoundingBox.Width;
          sy = radial_brush.BoundingBox.Height / radial_brush.BoundingBox.Width;
        }
        else
        {
          r0 *= radial_brush.BoundingBox.Height;
          r1 *= radial_brush.BoundingBox.Height;
          sx = radial_brush.BoundingBox.Width / radial_brush.BoundingBox.Height;
        }

        // The pattern is centered on the origin because the context is then translated to the box
        // center and scaled there.
        using (RadialGradient pattern = new RadialGradient(0, 0, r0, 0, 0, r1))
        {
          double alpha0 = this.PeekAlpha() * radial_brush.ColorStop1.Color.A;
          Color new_color0 = new Color(radial_brush.ColorStop1.Color.R, radial_brush.ColorStop1.Color.G, radial_brush.ColorStop1.Color.B, alpha0);
          pattern.AddColorStop(radial_brush.ColorStop1.Offset, new_color0);

          double alpha1 = this.PeekAlpha() * radial_brush.ColorStop2.Color.A;
          Color new_color1 = new Color(radial_brush.ColorStop2.Color.R, radial_brush.ColorStop2.Color.G, radial_brush.ColorStop2.Color.B, alpha1);
          pattern.AddColorStop(radial_brush.ColorStop2.Offset, new_color1);

          // This translate and scale stay on the context after SetFill returns and apply to later
          // drawing. DrawText saves the matrix before calling SetFill and restores it afterwards.
          this.Context.Translate(cx, cy);
          this.Context.Scale(sx, sy);
          this.Context.SetSource(pattern);
        }
      }
    }

    /// <inheritdoc/>
    public override void DrawText(GraphicsText text)
    {
      // The size is given in Pango units, as an absolute size rather than points.
      this.PangoLayout.FontDescription.AbsoluteSize = SCALE_FACTOR * text.Font.FontSize;
      this.PangoLayout.FontDescription.Family = text.Font.FontName;
      // Any weight other than Normal or Bold keeps the weight left by the previous text on this
      // shared layout.
      this.PangoLayout.FontDescription.Weight = text.Font.FontWeight switch
      {
        GraphicsFontWeights.Normal => Weight.Normal,
        GraphicsFontWeights.Bold => Weight.Bold,
        _ => this.PangoLayout.FontDescription.Weight
      };

      // CutText can shorten the caller's text.Text and end it with "..." until it fits MaxWidth.
      // This happens before escaping, so the width is measured on the plain text.
      this.CutText(text);
      // Escaping turns characters such as &, < and > into entities, so that SetMarkup shows them
      // literally instead of reading them as tags.
      string s = System.Security.SecurityElement.Escape(text.Text);
      if (text.UnderLine)
      {
        // The text is parsed as markup, so it is escaped first, whether it is underlined or not.
        s = "<u>" + s + "</u>";
      }

      this.PangoLayout.SetMarkup(s);
      // A radial brush moves and scales the context inside SetFill. Restoring the matrix
      // afterwards places the text with the original transform, while the pattern set by SetFill
      // stays in use as the source.
      Cairo.Matrix matrix = this.Context.Matrix;
      this.SetFill(text.Brush);
      this.Context.Matrix = matrix;
      // The layout's top-left corner is placed at the text position.
      this.Context.MoveTo(text.Position.X, text.Position.Y);
      Pango.CairoHelper.ShowLayout(this.Context, this.PangoLayout);
    }

    /// <inheritdoc/>
    public override GraphicsSize MeasureText(GraphicsText text)
    {
      // The measurement ignores this context and its transform, so results are in untransformed
      // units.
      return CairoGraphicCompiler.MeasureGraphicsText(text);
    }

    /// <summary>
    /// Return the size of a graphics text object in inch.
    /// </summary>
    /// <returns>The size of the text.</returns>
    /// <param name="text">Graphics text.</param>
    public static GraphicsSize MeasureGraphicsText(GraphicsText text)
    {
      // The one-by-one surface is needed only to give Pango a context. Nothing is drawn on it.
      using (ImageSurface surface_temp = new ImageSurface(Format.Argb32, 1, 1))
      {
        using (Context context_temp = new Context(surface_temp))
        {
          Layout pango_layout = Pango.CairoHelper.CreateLayout(context_temp);
          pango_layout.FontDescription = new Pango.FontDescription
          {
            AbsoluteSize = CairoGraphicCompiler.SCALE_FACTOR * text.Font.FontSize,
            Family = text.Font.FontName,
          };
          pango_layout.FontDescription.Weight = text.Font.FontWeight switch
          {
            GraphicsFontWeights.Normal => Weight.Normal,
            GraphicsFontWeights.Bold => Weight.Bold,
            _ => pango_layout.FontDescription.Weight
          };

          // SetText takes plain text; DrawText escapes the text before parsing it as markup, so
          // both measure the same text.
          pango_layout.SetText(text.Text);
          pango_layout.GetSize(out int width, out int height);

          // Converts the Pango units back to user units by dividing by 1024.
          return new GraphicsSize((double)width / CairoGraphicCompiler.SCALE_FACTOR,
                                  (double)height / CairoGraphicCompiler.SCALE_FACTOR);
        }
      }
    }

    /// <inheritdoc/>
    public override void DrawImage(GraphicsImage image)
    {
      // Saving and restoring keeps the translate and scale local to this image. For example, a
      // 200-unit-wide target for a 100-pixel image scales by 2.0.
      this.SaveContext();
      this.Context.Translate(image.Coordinates.X, image.Coordinates.Y);
      this.Context.Scale(image.Coordinates.Width / image.ImageWidth, image.Coordinates.Height / image.ImageHeight);
      this.Context.SetSource(image.ImageSurface);
      this.Context.Paint();
      this.RestoreContext();
    }

    /// <inheritdoc/>
    public override void NewPath()
    {
      this.Context.NewPath();
    }

    /// <inheritdoc/>
    public override void ClosePath()
    {
      this.Context.ClosePath();
    }

    /// <inheritdoc/>
    public override void DrawLine(GraphicsShapeLine line)
    {
      this.Context.MoveTo(line.XStart, line.YStart);
      this.Context.LineTo(line.XEnd, line.YEnd);
    }

    /// <inheritdoc/>
    public override void DrawRectangle(GraphicsShapeRectangle rectangle)
    {
      Rectangle r = new Rectangle(rectangle.Coordinates.X, rectangle.Coordinates.Y, rectangle.Coordinates.Width, rectangle.Coordinates.Height);
      this.Context.Rectangle(r);
    }

    /// <inheritdoc/>
    public override void DrawCircle(GraphicsShapeCircle circle)
    {
      // If the path already has a current point, Cairo's Arc first adds a line from it to the
      // start of the arc. Calling NewPath beforehand avoids that connecting line.
      this.Context.Arc(circle.X, circle.Y, circle.Radius, 0.0, 2.0 * Math.PI);
    }

    /// <inheritdoc/>
    public override void DrawArc(GraphicsShapeArc arc)
    {
      // Degrees become radians, and Cairo draws from start to end in the direction of increasing
      // angle. For example, 0 and 90 give 0 and 0.5π.
      double start = (arc.StartArcInDegree * Math.PI) / 180.0;
      double end = (arc.EndArcInDegree * Math.PI) / 180.0;

      this.Context.Arc(arc.Position.X, arc.Position.Y, arc.Radius, start, end);
    }

    /// <inheritdoc/>
    public override void DrawPolygone(GraphicsShapePolygone polygon)
    {
      // With no points there is no MoveTo, and only ClosePath is called.
      if (polygon.Points.Length > 0)
      {
        this.Context.MoveTo(polygon.Points[0].X, polygon.Points[0].Y);
      }

      // The loop starts at 1 because point 0 was already used by MoveTo.
      for (int i = 1; i < polygon.Points.Length; i++)
      {
        this.Context.LineTo(polygon.Points[i].X, polygon.Points[i].Y);
      }
      this.Context.ClosePath();
    }

    /// <inheritdoc/>
    public override void Stroke()
    {
      // Stroke and Fill consume the path. The preserve forms keep it, so the same path can be
      // filled and then stroked.
      this.Context.Stroke();
    }

    /// <inheritdoc/>
    public override void StrokePreserve()
    {
      this.Context.StrokePreserve();
    }

    /// <inheritdoc/>
    public override void Fill()
    {
      this.Context.Fill();
    }

    /// <inheritdoc/>
    public override void FillPreserve()
    {
      this.Context.FillPreserve();
    }
    #endregion methods
  }
}
