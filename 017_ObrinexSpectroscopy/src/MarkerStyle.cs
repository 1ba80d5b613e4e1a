namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// Point marker of a data set drawn as points; the names match the plot's marker types.
    /// </summary>
    public enum MarkerStyle
    {
        Circle
    }
}
