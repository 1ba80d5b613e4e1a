/*
 * Cap shapes for the end of an overlay line.
 */
namespace Obrinex.PlotEngine.Overlay
{
    public enum CapStyle
    {
        ArrowAnchor,
        DiamondAnchor,
        RoundAnchor,
        SquareAnchor
    }
}
