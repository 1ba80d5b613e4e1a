namespace Obrinex.GuiExtensions
{
    /// <summary>
    /// Cursor an update asks the GUI for; Unchanged leaves the cursor as it is.
    /// </summary>
    public enum CursorState
    {
        Unchanged,
        Busy,
        Default
    }
}
