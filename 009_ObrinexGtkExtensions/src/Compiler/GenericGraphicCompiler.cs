namespace Obrinex.GtkExtensions.Compiler
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Generic graphic compiler class.
  /// </summary>
  public abstract class GenericGraphicCompiler : IDisposable
  {
    #region private properties

    /// <summary>
    /// The stack alpha.
    /// </summary>
    protected Stack<double> StackAlpha;

    /// <summary>
    /// Gets the reference DPI.
    /// </summary>
    /// <value>The reference DPI.</value>
    public double ReferenceDpi { get; protected set; }
    #endregion

    #region abstract methods

    /// <summary>
    /// Dispose
    /// </summary>
    public abstract void Dispose();

    /// <summary>
    /// Sets the translate transform.
    /// </summary>
    /// <param name="translate">Translate.</param>
    public abstract void SetTranslateTransform(GraphicsTranslate translate);

    /// <summary>
    /// Sets the rotate transform.
    /// </summary>
    /// <param name="rotate">Rotate.</param>
    public abstract void SetRotateTransform(GraphicsRotate rotate);

    /// <summary>
    /// Sets the scale transform.
    /// </summary>
    /// <param name="scale">Scale.</param>
    public abstract void SetScaleTransform(GraphicsScale scale);

    /// <summary>
    /// Clip
    /// </summary>
    public abstract void Clip();

    /// <summary>
    /// Saves the context.
    /// </summary>
    public abstract void SaveContext();

    /// <summary>
    /// Restores the context.
    /// </summary>
    public abstract void RestoreContext();

    /// <summary>
    /// Sets the stroke.
    /// </summary>
    /// <param name="pen">Pen.</param>
    public abstract void SetStroke(GraphicsPen pen);

    /// <summary>
    /// Sets the fill.
    /// </summary>
    /// <param name="brush">Brush.</param>
    public abstract void SetFill(GraphicsBrush brush);

    /// <summary>
    /// Draws the text.
    /// </summary>
    /// <param name="text">Text.</param>
    public abstract void DrawText(GraphicsText text);

    /// <summary>
    /// Measures the text.
    /// </summary>
    /// <returns>The text.</returns>
    /// <param name="text">Text.</param>
    public abstract GraphicsSize MeasureText(GraphicsText text);

    /// <summary>
    /// Draws the image.
    /// </summary>
    /// <param name="image">Image.</param>
    public abstract void DrawImage(GraphicsImage image);

    /// <summary>
    /// News the path.
    /// </summary>
    public abstract void NewPath();

    /// <summary>
    /// Closes the path.
    /// </summary>
    public abstract void ClosePath();

    /// <summary>
    /// Draws the line.
    /// </summary>
    /// <param name="line">Line.</param>
    public abstract void DrawLine(GraphicsShapeLine line);

    /// <summary>
    /// Draws the rectangle.
    /// </summary>
    /// <param name="rectangle">Rectangle.</param>
    public abstract void DrawRectangle(GraphicsShapeRectangle rectangle);

    /// <summary>
    /// Draws the circle.
    /// </summary>
    /// <param name="circle">Circle.</param>
    public abstract void DrawCircle(GraphicsShapeCircle circle);

    /// <summary>
    /// Draws the polygone.
    /// </summary>
    /// <param name="polygon">Polygon.</param>
    public abstract void DrawPolygone(GraphicsShapePolygone polygon);

    /// <summary>
    /// Draws the arc.
    /// </summary>
    /// <param name="arc">Arc.</param>
    public abstract void DrawArc(GraphicsShapeArc arc);

    /// <summary>
    /// Stroke this instance.
    /// </summary>
    public abstract void Stroke();

    /// <summary>
    /// Strokes the preserve.
    /// </summary>
    public abstract void StrokePreserve();

    /// <summary>
    /// Fill this instance.
    /// </summary>
    public abstract void Fill();

    /// <summary>
    /// Fills the preserve.
    /// </summary>
    public abstract void FillPreserve();

    #endregion abstract methods

    #region basic methodss

    /// <summary>
    /// Pops the alpha.
    /// </summary>
    /// <returns>The alpha.</returns>
    public double PopAlpha()
    {
      // Pop throws on an empty stack, so each pop must match an earlier push.
      return this.StackAlpha.Pop();
    }

    /// <summary>
    /// Pushes the alpha.
    /// </summary>
    /// <param name="alpha">Alpha.</param>
    public void PushAlpha(double alpha)
    {
      // The alpha pushed is the product of all enclosing alphas; for example 0.5 pushed inside 0.5
      // stores 0.25.
      if (this.StackAlpha.Count > 0)
      {
        alpha *= this.StackAlpha.Peek();
      }

      this.StackAlpha.Push(alpha);
    }

    /// <summary>
    /// Peeks the alpha.
    /// </summary>
    /// <returns>The alpha.</returns>
    public double PeekAlpha()
    {
      // An empty stack means fully opaque.
      return this.StackAlpha.Count > 0 ? this.StackAlpha.Peek() : 1.0;
    }

    /// <summary>
    /// Sets the transformations.
    /// </summary>
    /// <param name="group">Group.</param>
    public void SetTransformations(List<GraphicsTransformation> group)
    {
      // Transforms are applied in list order and are cumulative; order changes the result.
      foreach (GraphicsTransformation transforms in group)
      {
        if (transforms is GraphicsTranslate)
        {
          this.SetTranslateTransform(transforms as GraphicsTranslate);
        }
        else if (transforms is GraphicsRotate)
        {
          this.SetRotateTransform(transforms as GraphicsRotate);
        }
        else if (transforms is GraphicsScale)
        {
          this.SetScaleTransform(transforms as GraphicsScale);
        }
      }
    }

    /// <summary>
    /// Sets the clip.
    /// </summary>
    /// <param name="shape">Shape.</param>
    public void SetClip(GraphicsShape shape)
    {
      // A null shape leaves the clip unchanged.
      if (shape != null)
      {
        //generate the shape to clip
        if (shape is GraphicsShapeLine)
        {
          this.DrawLine(shape as GraphicsShapeLine);
        }
        else if (shape is GraphicsShapeRectangle)
        {
          this.DrawRectangle(shape as GraphicsShapeRectangle);
        }
        else if (shape is GraphicsShapeCircle)
        {
          this.DrawCircle(shape as GraphicsShapeCircle);
        }
        else if (shape is GraphicsShapePolygone)
        {
          this.DrawPolygone(shape as GraphicsShapePolygone);
        }
        else if (shape is GraphicsShapeArc)
        {
          this.DrawArc(shape as GraphicsShapeArc);
        }
        else if (shape is GraphicsShapePath)
        {
          this.DrawPath(shape as GraphicsShapePath);
        }

        if (shape.IsClosed)
        {
          this.ClosePath();
        }

        // The clip stays until the caller restores its context.
        this.Clip();
      }
    }

    /// <summary>
    /// Measures the text.
    /// </summary>
    /// <returns>The text.</returns>
    /// <param name="text">Text.</param>
    /// <param name="font">Font.</param>
    public GraphicsSize MeasureText(string text, GraphicsFont font)
    {
      GraphicsText t = new GraphicsText();
      t.Text = text;
      t.Font = font;
      return this.MeasureText(t);
    }

    /// <summary>
    /// Cuts the text.
    /// </summary>
    /// <param name="text">Text.</param>
    protected void CutText(GraphicsText text)
    {
      // A negative MaxWidth turns truncation off.
      if (text.MaxWidth >= 0.0)
      {
        if (this.MeasureText(text).Width > text.MaxWidth)
        {
          string s = text.Text;
          while (true)
          {
            // One character is removed at a time and "..." appended until the text fits, so long
            // texts take many measurements.
            s = s.Substring(0, s.Length - 1);
            text.Text = s + "...";
            if (this.MeasureText(text).Width <= text.MaxWidth)
            {
              break;
            }

            // If even one character plus "..." does not fit, the text becomes empty.
            if (s.Length <= 1)
            {
              text.Text = string.Empty;
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Draws the text paragraph.
    /// </summary>
    /// <param name="paragraph">Paragraph.</param>
    public void DrawTextParagraph(GraphicsTextParagraph paragraph)
    {
      double actual_width = 0.0;

      GraphicsText target = new GraphicsText();
      target.Text = string.Empty;
      target.Position.X = paragraph.Coordinates.X;
      target.MaxWidth = paragraph.Coordinates.Width;
      target.Font = paragraph.Font;
      target.Brush = paragraph.Brush;

      GraphicsText unit_value = new GraphicsText();
      unit_value.Font = paragraph.Font;
      unit_value.Text = " ";

      GraphicsSize single_spaceSize = this.MeasureText(unit_value);

      // Lines are spaced at 1.2 times the height of a single space.
      double line_space = single_spaceSize.Height * 1.2;
      int max_lines = (int)(paragraph.Coordinates.Height / line_space);

      // A last partial line is counted if a full text height still fits; for example height 50
      // with line space 12 and text height 10 gives 4 + 1 = 5 lines.
      if (paragraph.Coordinates.Height - (max_lines * line_space) >= single_spaceSize.Height)
      {
        max_lines++;
      }

      int line_number = 0;

      string[] words = paragraph.Text.Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
      unit_value.Text = string.Empty;

      for (int i = 0; i < words.Length; i++)
      {
        // No line is drawn below the box: the words that would need one are dropped.
        if (line_number >= max_lines)
        {
          break;
        }

        unit_value.Text = words[i];

        //if the word does not fit in our coordinates range, we end the loop
        GraphicsSize ts = this.MeasureText(unit_value);

        // A word wider than the whole box gets a line of its own and is truncated with "..." by
        // DrawText.
        if (ts.Width > paragraph.Coordinates.Width)
        {
          if (target.Text == string.Empty)
          {
            target.Position.Y = paragraph.Coordinates.Y + line_number * line_space;
            target.Text = unit_value.Text;
            this.DrawText(target);
            target.Text = string.Empty;
            actual_width = 0.0;
            line_number++;
          }
          else
          {
            target.Position.Y = paragraph.Coordinates.Y + line_number * line_space;
            this.DrawText(target);
            target.Text = string.Empty;
            actual_width = 0.0;
            line_number++;
            // i-- measures the same word again on the new line after flushing the current one.
            i--;
          }
        }
        else if (ts.Width + actual_width > paragraph.Coordinates.Width)
        {
          target.Position.Y = paragraph.Coordinates.Y + line_number * line_space;
          this.DrawText(target);
          target.Text = string.Empty;
          line_number++;
          actual_width = 0.0;
          i--;
        }
        else
        {
          // A trailing space is kept on every line; it is counted in actual_width.
          target.Text = target.Text + words[i] + " ";
          actual_width += ts.Width + single_spaceSize.Width;
        }
      }

      // The last line is drawn only if it still fits, as every line before it.
      if (line_number < max_lines && target.Text != string.Empty)
      {
        target.Position.Y = paragraph.Coordinates.Y + line_number * line_space;
        this.DrawText(target);
      }
    }

    /// <summary>
    /// Draws the path.
    /// </summary>
    /// <param name="path">Path.</param>
    public void DrawPath(GraphicsShapePath path)
    {
      if (path.Shapes.Count > 0)
      {
        foreach (GraphicsShape shape in path.Shapes)
        {
          // Only line segments of a path are drawn; other shape types in Shapes are skipped.
          if (shape is GraphicsShapeLine)
          {
            this.DrawLine(shape as GraphicsShapeLine);
          }
        }
      }
    }
    #endregion
  }
}
