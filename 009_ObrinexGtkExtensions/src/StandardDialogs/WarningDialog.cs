namespace Obrinex.GtkExtensions.StandardDialogs
{
  using Gtk;
  using Obrinex.GuiExtensions.Dialog;
  using Obrinex.Unix;

  /// <summary>
  /// Warning dialog.
  /// </summary>
  public class WarningDialog : StandardDialog
  {
    #region constructors/destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="WarningDialog"/> class.
    /// </summary>
    /// <param name="parent">Owner window.</param>
    /// <param name="arg">Argument.</param>
    protected WarningDialog(Window parent, DialogArgsTempleate arg) : base(parent, arg)
    {
      // An empty title falls back to the localized "Info", the same default text as the info
      // dialog rather than a warning title.
      if (string.IsNullOrEmpty(this.Title))
      {
        this.Title = Catalog.GetString("Info");
      }
    }
    #endregion constructors/destructors

    /// <summary>
    /// Runs the specified dialog.
    /// </summary>
    /// <param name="parent">Parent window.</param>
    /// <param name="arg">Dialog setttings.</param>
    public static void Run(Window parent, DialogArgsTempleate arg)
    {
      var dg = new WarningDialog(parent, arg);
      // Only an Ok button is offered, so the response is Ok, DeleteEvent or, on timeout, Unknown.
      dg.ShowDialog(DialogFlags.Modal, MessageType.Warning, ButtonsType.Ok);
    }
  }
}
