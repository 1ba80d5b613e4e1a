using Obrinex.Common;
using Cairo;
using Xwt;
using Xwt.Drawing;
using Obrinex.SpectralData;
using Obrinex.Unix;
using Obrinex.PlotEngine.Overlay.Annotation;

namespace Obrinex.PlotEngine
{
    /// <summary>
    /// Selects how a plot engine instance behaves; Normal is the first member.
    /// </summary>
    public enum PlotEngineType
    {
        Normal,
        Synchronous,
        Preview,
    }


    /// <summary>
    /// How the plot background is rendered; Unchanged leaves it as it is.
    /// </summary>
    public enum BackgroundType
    {
        Unchanged,
        Grayscaled,
        Dashed,
    }
}
