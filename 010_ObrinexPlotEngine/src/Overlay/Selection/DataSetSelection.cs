/*
 * Marks one spectrum's data points with small filled squares, thinned so markers don't crowd. The
 * constructor looks up the plot's data set by spectrum id and copies the spectrum's colour, label
 * and z-order onto it, so that lookup must succeed.
 */
using System;
using Xwt.Drawing;
using Obrinex.Spectroscopy;

namespace Obrinex.PlotEngine.Overlay.Selection
{
  public class DataSetSelection
  {
    readonly IPlotEngine plot;
    readonly DataSet data_set;

    public DataSetSelection (IPlotEngine plot, Spectrum spectrum)
    {
      this.plot = plot;

      data_set = this.plot.DataSets[spectrum.Id];
      data_set.Color = spectrum.Color;
      data_set.Label = spectrum.Label;
      data_set.ZOrder = spectrum.ZOrder;
    }

    public void Draw (Context ctx)
    {
      if (!data_set.IsVisible)
        return;

      double xmin = plot.PhysicalXMin;
      double xmax = plot.PhysicalXMax;
      double ymax = plot.PhysicalYMax;
      double ymin = plot.PhysicalYMin;

      ctx.Save();
      ctx.SetColor (data_set.Color.ToXwtColor());

      double x, y;
      double xlast = Double.MinValue;
      double ylast = Double.MinValue;

      for (int i = 0; i < data_set.Count; i++)
      {
        x = plot.GetPhysicalXCoord (data_set.X[i], false);
        y = plot.GetPhysicalYCoord (data_set.Y[i], false);

        // Skips points closer than √120 ≈ 11 px to the last drawn marker. The Double.MinValue
        // start makes the first distance infinite, so the first point inside the area is drawn.
        if (Math.Pow (x - xlast, 2) + Math.Pow (y - ylast, 2) < 10 * 10 * 1.2)
          continue;

        // The test treats ymax as the top edge and ymin as the bottom; points on or past an edge
        // are skipped and don't move the last position.
        if ((x <= xmin) || (x >= xmax) || (y <= ymax) || (y >= ymin))
          continue;

        // A 7 by 7 square spanning x − 3 to x + 4.
        ctx.Rectangle (x - 3, y - 3, 7, 7);
        ctx.Fill();

        xlast = x;
        ylast = y;
      }

      ctx.Restore();
    }
  }
}
