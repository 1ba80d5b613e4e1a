/*
 * Holds the shared state of a plot overlay annotation and converts it to and from XML bytes. That
 * state covers position and extent in world coordinates, colour, text, font and line settings.
 * Serialize writes a plain base-type copy with no plot attached. Deserialize reads that base
 * object back and, from its Type field, wraps it in the matching shape subclass bound to a given
 * plot. The drawing and mouse hooks here do nothing and are meant to be overridden by shapes.
 * Equality and hashing cover style, geometry, text, plot type id and Type, but not Visible or
 * Interactive.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Gdk;
using Xwt.Drawing;
using Obrinex.Common;

namespace Obrinex.PlotEngine.Overlay.Annotation
{
  [Serializable]
  public class Annotation
  {
    /// <summary>
    /// Plot that supplies coordinate conversion, the plot type id and the GTK widget; it is null on
    /// the copy built by Serialize.
    /// </summary>
    protected IPlotEngine plot;

    private bool interactive;

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public bool Visible { get; set; }
    public uint ColorArgb { get; set; }

    public string Text { get; set; }
    public string FontFamily { get; set; }
    public double FontSize { get; set; }
    public Obrinex.Common.FontStyle FontStyle { get; set; }

    public double LineWidth { get; set; }
    public Obrinex.Common.LineStyle LineStyle { get; set; }
    public CapStyle CapStyle { get; set; }
    public int PlotTypeId { get; set; }

    /// <summary>
    /// Deserialize switches on this to pick the concrete shape; shape constructors set it.
    /// </summary>
    public AnnotationType Type;

    protected Annotation()
    {
    }
    
    /// <summary>
    /// Throws if the serializer yields null and returns null for a Type with no matching case;
    /// otherwise returns a new subclass instance that copies the deserialized fields and is bound
    /// to plot.
    /// </summary>
    public static Annotation Deserialize (IPlotEngine plot, byte[] data)
    {
      using (var stream = new MemoryStream (data))
      {
        // Create the XmlSerializer
        var xmlSerializer = new XmlSerializer (typeof (Annotation));

        // Call the Deserialize method and cast to the object type.
        var deserialized = (Annotation)xmlSerializer.Deserialize (stream);
        
        // Check for valid de-serialization
        if (deserialized == null)
          throw new Exception (Obrinex.Unix.Catalog.GetString ("Error while deserialization."));
        
        switch (deserialized.Type)
        {
          case AnnotationType.Text:
            return new Text (plot, deserialized);
          case AnnotationType.Line:
            return new Line (plot, deserialized);
          case AnnotationType.Rectangle:
            return new Rectangle (plot, deserialized);
          case AnnotationType.Ellipse:
            return new Ellipse(plot, deserialized);
          case AnnotationType.Arrow:
            return new Arrow (plot, deserialized);
          case AnnotationType.DoubleArrow:
            return new DoubleArrow (plot, deserialized);
          default:
            return null;
        }
      }
    }

    public byte[] Serialize()
    {
      using (var stream = new MemoryStream())
      {
        // Create the XmlSerializer
        var xmlSerializer = new XmlSerializer (typeof (Annotation));

        // Serialize the object
        xmlSerializer.Serialize (stream, new Annotation (null, this));

        return stream.ToArray();
      }
    }

    /// <summary>
    /// Needs a non-null plot because it reads plot.PlotTypeId. New annotations start hidden and
    /// non-interactive, with empty text and font family.
    /// </summary>
    protected Annotation (IPlotEngine plot, AnnotationType type)
    {
      this.plot = plot;
      this.Visible = false;
      this.Interactive = false;
      this.PlotTypeId = plot.PlotTypeId;
      this.Text = String.Empty;
      this.FontFamily = String.Empty;
      this.Type = type;
    }

    /// <summary>
    /// Copies every persisted field from a; Serialize uses it with a null plot, and the subclass
    /// copy constructors use it with a live plot.
    /// </summary>
    protected Annotation (IPlotEngine plot, Annotation a)
    {
      this.plot = plot;
      this.X = a.X;
      this.Y = a.Y;
      this.Width = a.Width;
      this.Height = a.Height;
      this.Visible = a.Visible;
      this.Interactive = a.Interactive;
      this.Text = a.Text;
      this.FontFamily = a.FontFamily;
      this.FontSize = a.FontSize;
      this.FontStyle = a.FontStyle;
      this.ColorArgb = a.ColorArgb;
      this.LineWidth = a.LineWidth;
      this.LineStyle = a.LineStyle;
      this.CapStyle = a.CapStyle;
      this.PlotTypeId = a.PlotTypeId;
      this.Type = a.Type;
    }

    
    public virtual void Draw (Context ctx)
    {
    }

    public virtual void Motion (int x, int y, ModifierType modifier)
    {
    }

    public virtual void ButtonPressed (int x, int y, ModifierType modifier)
    {
    }

    public virtual void ButtonReleased (int x, int y, ModifierType modifier)
    {
    }

    /// <summary>
    /// Compares the same fields the hash combines; Visible, Interactive and the plot are ignored,
    /// so a hidden copy equals a visible one.
    /// </summary>
    public override bool Equals (object obj)
    {
      var annotation = obj as Annotation;

      if (annotation == null)
        return false;

      if (!this.CapStyle.Equals (annotation.CapStyle))
        return false;

      if (!this.ColorArgb.Equals (annotation.ColorArgb))
        return false;

      if (!this.FontFamily.Equals (annotation.FontFamily))
        return false;

      if (!this.FontSize.Equals (annotation.FontSize))
        return false;

      if (!this.FontStyle.Equals (annotation.FontStyle))
        return false;

      if (!this.Height.Equals (annotation.Height))
        return false;

      if (!this.LineStyle.Equals (annotation.LineStyle))
        return false;

      if (!this.LineWidth.Equals (annotation.LineWidth))
        return false;

      if (!this.PlotTypeId.Equals (annotation.PlotTypeId))
        return false;

      if (!this.Text.Equals (annotation.Text))
        return false;

      if (!this.Width.Equals (annotation.Width))
        return false;

      if (!this.X.Equals (annotation.X))
        return false;

      if (!this.Y.Equals (annotation.Y))
        return false;

      if (!this.Type.Equals (annotation.Type))
        return false;

      return true;
    }

    public override int GetHashCode()
    {
      // XOR of the hashes of the fields Equals compares, so equal annotations hash alike.
      return CapStyle.GetHashCode()
          ^  ColorArgb.GetHashCode()
          ^  FontFamily.GetHashCode()
          ^  FontSize.GetHashCode()
          ^  FontStyle.GetHashCode()
          ^  Height.GetHashCode()
          ^  LineStyle.GetHashCode()
          ^  LineWidth.GetHashCode()
          ^  PlotTypeId.GetHashCode()
          ^  Text.GetHashCode()
          ^  Width.GetHashCode()
          ^  X.GetHashCode()
          ^  Y.GetHashCode()
          ^  Type.GetHashCode();
    }

    /// <summary>
    /// Setting it also swaps the plot window's cursor, Pencil for true and Tcross for false, but
    /// only when a plot and its GDK window exist; the flag is stored either way.
    /// </summary>
    public virtual bool Interactive
    {
      get { return interactive; }
      set
      {
        if ((plot != null) && (plot.GtkWidget.Window != null))
        {
          if (value)
            plot.GtkWidget.Window.Cursor = new Gdk.Cursor (Gdk.Display.Default,
                                                           Gdk.CursorType.Pencil);
          else
            plot.GtkWidget.Window.Cursor =  new Gdk.Cursor (Gdk.Display.Default,
                                                            Gdk.CursorType.Tcross);
        }

        interactive = value;
      }
    }

    protected Obrinex.Common.Font Font
    {
      get
      {
        try
        {
          // Joins family, style and size with spaces into a font name; any exception while parsing
          // falls back to "arial 12".
          return Obrinex.Common.Font.FromName (FontFamily + " " +  FontStyle + " " + FontSize);
        }
        catch
        {
          return Obrinex.Common.Font.FromName ("arial 12");
        }
      }
    }

    protected Obrinex.Common.Color Color
    {
      get { return Obrinex.Common.Color.FromAgbr (ColorArgb); }
    }

    /// <summary>
    /// Screen-space rectangle of the plot's data area that shapes clip their drawing to.
    /// </summary>
    public Xwt.Rectangle ClippingRegion
    {
      get
      {
        // Min and Abs keep the rectangle valid whichever way the physical ends are ordered;
        // PhysicalYMin 400 and PhysicalYMax 20 give y 20 and height 380.
        double x = Math.Min (plot.PhysicalXMin, plot.PhysicalXMax);
        double y = Math.Min (plot.PhysicalYMin, plot.PhysicalYMax);
        double w = Math.Abs (plot.PhysicalXMax - plot.PhysicalXMin);
        double h = Math.Abs (plot.PhysicalYMax - plot.PhysicalYMin);

        return new Xwt.Rectangle (x, y, w, h);
      }
    }
  }
}
