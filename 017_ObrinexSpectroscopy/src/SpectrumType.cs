/*
 * Kinds of spectrum; CSV spectrum files store the member name.
 */
namespace Obrinex.Spectroscopy
{
    public enum SpectrumType
    {
        Normal,
        Fluid,
        Reflectance,
        FiberTransflectance
    }
}
