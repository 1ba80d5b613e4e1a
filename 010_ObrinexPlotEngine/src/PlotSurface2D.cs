/*
 * GTK drawing area that hosts an XwPlot surface and paints it from cached bitmaps instead of
 * drawing on each expose. UpdateCache renders the background, the plot, then overlays and the
 * legend into an offscreen image, keeping a plot-only bitmap and a complete one. OnDrawn only
 * copies the complete bitmap to the screen, and Refresh rebuilds the cache and queues a redraw.
 * Nothing renders until the first size allocation. Wrapped members forward to the inner surface
 * under lock(this), which also guards the caches; the lock is re-entrant, so UpdateCache calling
 * Draw is fine.
 */
using System;
using System.Collections;
using Gtk;
using XwPlot;

namespace Obrinex.PlotEngine
{
  public class PlotSurface2D : DrawingArea, IPlotSurface
  {
    /// <summary>
    /// BackgroundCleared is raised after the background fill and before the plot is drawn.
    /// </summary>
    public delegate void BackgroundClearedHandler(Xwt.Drawing.Context ctx, Xwt.Rectangle bounds);
    /// <summary>
    /// only_static_overlays receives true on a full rebuild and false when only overlays are
    /// redrawn over the cached plot.
    /// </summary>
    public delegate void LinesDrawnHandler(Xwt.Drawing.Context ctx, bool only_static_overlays);

    public event LinesDrawnHandler            LinesDrawn;
    public event BackgroundClearedHandler     BackgroundCleared;
    /// <summary>
    /// AddLegend asks subscribers for a legend when drawables exist but none is set;
    /// AutoRemoveLegend follows dropping a legend that does not fit.
    /// </summary>
    public event EventHandler<System.EventArgs> AddLegend;
    public event EventHandler<System.EventArgs> AutoRemoveLegend;

    private readonly XwPlot.PlotSurface2D __ps;

    /// <summary>
    /// Complete image painted by OnDrawn: plot plus overlays and legend.
    /// </summary>
    private Xwt.Drawing.BitmapImage bitmap_cache = null;
    /// <summary>
    /// Background and plot without overlays, reused by UpdateCache(true) to redraw only the
    /// overlays.
    /// </summary>
    private Xwt.Drawing.BitmapImage bitmap_without_overlays_cache = null;
    private Gdk.Rectangle current_allocation;
    /// <summary>
    /// Becomes true on the first allocation; before that UpdateCache does nothing. Volatile because
    /// it is read outside the lock.
    /// </summary>
    private volatile bool is_allocated;

    private Obrinex.Common.Color background_color = Obrinex.Common.Color.TRANSPARENT;
    
    /// <summary>
    /// False when a primary axis is missing or any of its world bounds is NaN; the plot and
    /// overlays are then not drawn.
    /// </summary>
    private bool __AxesAreValid
    {
      get
      {
        if ((XAxis1 == null) || (YAxis1 == null))
          return false;

        if (Double.IsNaN (XAxis1.WorldMax) || Double.IsNaN (XAxis1.WorldMin)
            || Double.IsNaN (YAxis1.WorldMax) || Double.IsNaN (YAxis1.WorldMin))
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Missing secondary axes count as valid here; only NaN bounds fail.
    /// </summary>
    private bool __Axes2AreValid
    {
      get
      {
        if ((XAxis2 == null) || (YAxis2 == null))
          return true;

        if (Double.IsNaN (XAxis2.WorldMax) || Double.IsNaN (XAxis2.WorldMin)
            || Double.IsNaN (YAxis2.WorldMax) || Double.IsNaN (YAxis2.WorldMin))
        {
          return false;
        }

        return true;
      }
    }

    public PlotSurface2D()
      : base()
    {
      __ps = new XwPlot.PlotSurface2D();

      CanFocus = false;
      // Requests at least 200 by 150 pixels.
      SetSizeRequest (200, 150);
    }

    public void Refresh()
    {
      // The cache must be rebuilt before the redraw is queued, since OnDrawn only paints
      // bitmap_cache.
      UpdateCache();
      QueueDrawArea();
    }

    internal void QueueDrawArea()
    {
      lock (this)
        QueueDrawArea (0, 0, Allocation.Width, Allocation.Height);
    }

    internal void UpdateCache()
      => UpdateCache (false);

    internal void UpdateCache (bool only_overlays)
    {
      if (!is_allocated)
        return;

      lock (this)
      {
        Xwt.Drawing.ImageBuilder ib;

        // Overlay-only mode starts from a copy of the plot-only bitmap, sized from that bitmap;
        // without one it falls back to a full render.
        if (only_overlays && (bitmap_without_overlays_cache != null))
        {
          ib = new Xwt.Drawing.ImageBuilder (bitmap_without_overlays_cache.Width, bitmap_without_overlays_cache.Height);
          ib.Context.DrawImage (bitmap_without_overlays_cache, 0.0, 0.0, 1.0);
        }
        else
        {
          ib = new Xwt.Drawing.ImageBuilder ((double)current_allocation.Width,
                                             (double)current_allocation.Height);

          // Cleared so the steps below perform the full render.
          only_overlays = false;
        }

        Xwt.Rectangle bounds = new Xwt.Rectangle (0.0, 0.0,
                                                  (double)current_allocation.Width, (double)current_allocation.Height);

        using (Xwt.Drawing.Context ctx = ib.Context)
        {
          try
          {
            if (!only_overlays)
            {
              ctx.Save();
              ctx.SetColor (background_color.ToXwtColor());
              ctx.Rectangle (bounds);
              ctx.Fill();
              ctx.Restore();
            }

            // Raised in both modes, on the fresh background or on the copied plot.
            BackgroundCleared?.Invoke (ctx, bounds);

            if (!only_overlays && (__AxesAreValid))
              Draw (ctx, bounds);

            if (!only_overlays)
            {
              bitmap_without_overlays_cache?.Dispose();
              // Snapshot taken before overlays so later overlay-only redraws can start from it.
              bitmap_without_overlays_cache = ib.ToBitmap();
            }

            // With no physical axis caches or invalid axes, overlays and legend are skipped and
            // the bitmap is stored as it is.
            if ((PhysicalXAxis1Cache == null) || (PhysicalYAxis1Cache == null) || !__AxesAreValid)
            {
              bitmap_cache?.Dispose();
              bitmap_cache = ib.ToBitmap();
              ib.Dispose();
              return;
            }

            // Overlays first, then the legend on top of them.
            LinesDrawn?.Invoke (ctx, !only_overlays);
            DrawLegend (ctx);

            bitmap_cache?.Dispose();
            bitmap_cache = ib.ToBitmap();

            ib.Dispose();
          }
          catch (Exception xc)
          {
            // Exceptions are only logged, and the caches keep whatever was last assigned.
            Console.WriteLine ("Exception in PlotSurface2D.UpdateCache(): " + xc);
          }
        }
      }
    }

    public void DrawLegend (Xwt.Drawing.Context ctx)
    {
      // Draws only when a legend is set and the inner surface has legend info, using its stored
      // position, entries and scale.
      if ((Legend != null) && (__ps.Legend != null) && (__ps.LegendInfo != null))
        Legend.Draw (ctx, __ps.LegendInfo.Position, __ps.LegendInfo.Drawables, __ps.LegendInfo.Scale);
    }

    protected override bool OnDrawn(Cairo.Context cairo_context)
    {
      lock (this)
      {
        // Before the first cache exists nothing is painted; returning true marks the event
        // handled.
        if (bitmap_cache == null)
          return true;

        // The cast requires Xwt to run on its GTK backend; any other backend fails the cast.
        var pixbuf = ((Xwt.GtkBackend.GtkImage)Xwt.Toolkit.GetBackend (bitmap_cache)).ToPixbuf (bitmap_cache.Width, bitmap_cache.Height);

        Gdk.CairoHelper.SetSourcePixbuf (cairo_context, pixbuf, 0, 0);
        cairo_context.Paint();
      }

      return true;
    }

    protected override void OnSizeAllocated(Gdk.Rectangle allocation)
    {
      lock (this)
      {
        // The allocation is stored first so UpdateCache renders at the new size.
        is_allocated = true;
        current_allocation = allocation;

        // The legend fit is checked before rendering, so a legend that no longer fits is already
        // gone from this frame.
        CheckLegendSize (allocation);
        UpdateCache();

        base.OnSizeAllocated (allocation);
      }
    }

    public void CheckLegendSize()
      => CheckLegendSize (Allocation);
    
    private void CheckLegendSize (Gdk.Rectangle allocation)
    {
      // With no drawables, no legend is added or removed.
      if (Drawables.Count == 0)
        return;

      lock (this)
      {
        // Subscribers get a chance to create a legend before the size check.
        if ((Legend == null) && (AddLegend != null))
          AddLegend.Invoke (this, System.EventArgs.Empty);

        if (Legend == null)
          return;

        // A sample height of 15 with 10 drawables estimates 15 × 10 × 1.6 = 240; against a
        // 200-pixel allocation the legend is removed.
        if (EstimatedLegendHeight (Legend.Font) > allocation.Height)
        {
          if (Legend != null)
          {
            Console.WriteLine ("Disable legend");

            Legend = null;
            AutoRemoveLegend?.Invoke (this, System.EventArgs.Empty);
          }

          return;
        }
      }
    }

    #region Wrapped methods

    public virtual void Draw (Xwt.Drawing.Context ctx, Xwt.Rectangle bounds)
    {
      lock (this)
        __ps.Draw (ctx, bounds);
    }

    internal double EstimatedLegendHeight (Xwt.Drawing.Font legend_font)
    {
      // Measures one line of mixed-case sample text and assumes each drawable takes 1.6 such
      // lines.
      var tl_for_height = new Xwt.Drawing.TextLayout { Font = legend_font, Text = "abcABC" };

      return tl_for_height.GetSize().Height * Drawables.Count * 1.6;
    }

    #endregion // Wrapped methods

    #region Wrapped properties

    /// <summary>
    /// Used as the fill of each full rebuild, so a change shows only after the next full
    /// UpdateCache.
    /// </summary>
    public Obrinex.Common.Color BackgroundColor
    {
      get
      {
        lock (this)
          return background_color;
      }
      set
      {
        lock (this)
          background_color = value;
      }
    }

    /// <summary>
    /// The Add overloads only forward to the inner surface and don't rebuild the cache; Refresh or
    /// a new allocation is needed for changes to appear.
    /// </summary>
    public void Add (IDrawable p, int zOrder)
    {
      lock (this)
        __ps.Add (p, zOrder);
    }

    public void Add (IDrawable p)
    {
      lock (this)
        __ps.Add (p);
    }

    public void Add (IDrawable p, XAxisPosition xp, YAxisPosition yp)
    {
      lock (this)
        __ps.Add (p, xp, yp);
    }

    public void Add (IDrawable p, XAxisPosition xp, YAxisPosition yp, int zOrder)
    {
      lock (this)
        __ps.Add (p, xp, yp, zOrder);
    }

    public void Clear()
    {
      lock (this)
        __ps.Clear();
    }

    public Legend Legend
    {
      get
      {
        lock (this)
          return __ps.Legend;
      }
      set
      {
        lock (this)
          __ps.Legend = value;
      }
    }

    public double Padding
    {
      get
      {
        lock (this)
          return __ps.Padding;
      }
      set
      {
        lock (this)
          __ps.Padding = value;
      }
    }

    public int LegendZOrder
    {
      get
      {
        lock (this)
          return __ps.LegendZOrder;
      }
      set
      {
        lock (this)
          __ps.LegendZOrder = value;
      }
    }

    public Xwt.Drawing.Color PlotBackColor
    {
      set
      {
        lock (this)
          __ps.PlotBackColor = value;
      }
    }

    public Xwt.Drawing.BitmapImage PlotBackImage
    {
      set
      {
        lock (this)
          __ps.PlotBackImage = value;
      }
    }

    public Xwt.Drawing.Color TitleColor
    {
      set
      {
        lock (this)
          __ps.TitleColor = value;
      }
    }

    public ArrayList Drawables
    {
      get
      {
        lock (this)
          return __ps.Drawables;
      }
    }

    public ArrayList XAxisPositions
    {
      get
      {
        lock (this)
          return __ps.XAxisPositions;
      }
    }

    public ArrayList YAxisPositions
    {
      get
      {
        lock (this)
          return __ps.YAxisPositions;
      }
    }

    public void Remove (IDrawable p, bool updateAxes)
    {
      lock (this)
        __ps.Remove (p, updateAxes);
    }

    public string Title
    {
      get
      {
        lock (this)
          return __ps.Title;
      }
      set
      {
        lock (this)
          __ps.Title = value;
      }
    }

    public Xwt.Drawing.Font TitleFont
    {
      get
      {
        lock (this)
          return __ps.TitleFont;
      }
      set
      {
        lock (this)
          __ps.TitleFont = value;
      }
    }

    public void AddAxesConstraint (AxesConstraint c)
    {
      lock (this)
        __ps.AddAxesConstraint (c);
    }

    public Axis XAxis1
    {
      get
      {
        lock (this)
          return __ps.XAxis1;
      }
      set
      {
        lock (this)
          __ps.XAxis1 = value;
      }
    }

    public Axis YAxis1
    {
      get
      {
        lock (this)
          return __ps.YAxis1;
      }
      set
      {
        lock (this)
          __ps.YAxis1 = value;
      }
    }

    public Axis XAxis2
    {
      get
      {
        lock (this)
          return __ps.XAxis2;
      }
      set
      {
        lock (this)
          __ps.XAxis2 = value;
      }
    }

    public Axis YAxis2
    {
      get
      {
        lock (this)
          return __ps.YAxis2;
      }
      set
      {
        lock (this)
          __ps.YAxis2 = value;
      }
    }

    public bool AutoScaleTitle
    {
      get
      {
        lock (this)
          return __ps.AutoScaleTitle;
      }
      set
      {
        lock (this)
          __ps.AutoScaleTitle = value;
      }
    }

    public bool AutoScaleAutoGeneratedAxes
    {
      get
      {
        lock (this)
          return __ps.AutoScaleAutoGeneratedAxes;
      }
      set
      {
        lock (this)
          __ps.AutoScaleAutoGeneratedAxes = value;
      }
    }

    /// <summary>
    /// Width and Height report the allocation stored by OnSizeAllocated, 0 before the first one.
    /// </summary>
    public int Width
    {
      get
      {
        lock (this)
          return current_allocation.Width;
      }
    }

    public int Height
    {
      get
      {
        lock (this)
          return current_allocation.Height;
      }
    }

    /// <summary>
    /// UpdateCache reads both physical axis caches to decide whether overlays and legend can be
    /// drawn.
    /// </summary>
    public PhysicalAxis PhysicalXAxis1Cache
    {
      get
      {
        lock (this)
          return __ps.PhysicalXAxis1Cache;
      }
    }

    public PhysicalAxis PhysicalYAxis1Cache
    {
      get
      {
        lock (this)
          return __ps.PhysicalYAxis1Cache;
      }
    }
    #endregion // Wrapped properties
  }
}
