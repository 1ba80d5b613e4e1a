/*
 * Enums for plot engine modes and background rendering styles.
 */
namespace Obrinex.PlotEngine
{
    public enum PlotEngineType
    {
        Normal,
        Synchronous,
        Preview,
        CPP,
    }


    public enum BackgroundType
    {
        Unchanged,
        Grayscaled,
        Dashed,
    }
}
