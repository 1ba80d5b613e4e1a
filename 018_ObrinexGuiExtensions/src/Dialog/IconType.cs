namespace Obrinex.GuiExtensions.Dialog
{
    /// <summary>
    /// Window icon of a dialog; None lets the GUI choose.
    /// </summary>
    public enum IconType
    {
        None,
        Warning
    }
}
