namespace Obrinex.Spectroscopy.Method
{
    /// <summary>
    /// How a substance is measured: solid (Normal), fluid, with an insert, or otherwise.
    /// </summary>
    public enum SubstanceType
    {
        Normal,
        Fluid,
        Insert,
        Other
    }
}
