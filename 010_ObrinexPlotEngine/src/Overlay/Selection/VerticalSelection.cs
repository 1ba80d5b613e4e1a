/*
 * Full-width band between rows y1 and y2, using int.MaxValue width.
 */
namespace Obrinex.PlotEngine.Overlay.Selection
{
  public class VerticalSelection : RubberBandSelection
  {
    public VerticalSelection (IPlotEngine p, int y1, int y2)
      : base (p, 0, y1, int.MaxValue, y2 - y1)
    {
    }
  }
}
