namespace Obrinex.GtkExtensions.GuiSync
{
  using Gdk;
  using Gtk;

  using GuiExtensions;

  /// <summary>
  /// Cursor wrapper.
  /// </summary>
  public static class Cursor
  {
    /// <summary>
    /// Update the cursor.
    /// </summary>
    /// <param name="parent">Parent.</param>
    /// <param name="cursor_state">Option indicating whether the cursor should be set to busy or idle.</param>
    public static void UpdateCursor(Gtk.Window parent, CursorState cursor_state)
    {
      // Any state other than Busy, including Unchanged, sets the arrow cursor.
      if (cursor_state == CursorState.Busy)
      {
        // Before the window is realized it has no Gdk.Window, so the cursor change is skipped
        // rather than failing.
        if (parent.IsRealized == true && parent.Window != null)
        {
#pragma warning disable 0612
          parent.Window.Cursor = new Gdk.Cursor(Display.Default, CursorType.Watch);
#pragma warning restore 0612
        }
      }
      else
      {
        if (parent.IsRealized == true && parent.Window != null)
        {
#pragma warning disable 0612
          parent.Window.Cursor = new Gdk.Cursor(Display.Default, CursorType.Arrow);
#pragma warning restore 0612
        }
      }
    }
  }
}
