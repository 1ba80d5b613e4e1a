/*
 * Full-height band between columns x1 and x2, using int.MaxValue height.
 */
namespace Obrinex.PlotEngine.Overlay.Selection
{
  public class HorizontalSelection : RubberBandSelection
  {
    public HorizontalSelection (IPlotEngine p, int x1, int x2)
      : base (p, x1, 0, x2 - x1, int.MaxValue)
    {
    }
  }
}
