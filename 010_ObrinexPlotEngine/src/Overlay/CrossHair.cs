/*
 * A rubber-band selection of zero size anchored at one point.
 */
namespace Obrinex.PlotEngine.Overlay
{
  public class CrossHair : RubberBandSelection
  {
    public CrossHair (IPlotEngine p, int x, int y)
      : base (p, x, y, 0, 0)
    {
    }
  }
}
