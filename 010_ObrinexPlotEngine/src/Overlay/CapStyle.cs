using System.Xml.Serialization;
using Obrinex.Common;
using Obrinex.PlotEngine;
using Obrinex.PlotEngine.Overlay;
using Obrinex.PlotEngine.Serialization;
using Obrinex.Unix;
using Xwt;
using Xwt.Drawing;

namespace Obrinex.PlotEngine.Overlay
{
    /// <summary>
    /// Shape drawn at the end of a line or arrow.
    /// </summary>
    public enum CapStyle
    {
        ArrowAnchor,
        DiamondAnchor,
        RoundAnchor,
        SquareAnchor
    }
}
