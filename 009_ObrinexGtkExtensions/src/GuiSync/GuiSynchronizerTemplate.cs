using System;
using System.Threading;
using Gtk;
using Obrinex.GuiExtensions;

using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GtkExtensions.GuiSync
{
  using Obrinex.GtkExtensions.StandardDialogs;

  /// <summary>
  /// Gui synchronizer template.
  /// </summary>
  public abstract class GuiSynchronizerTemplate<T, U, V>
    where T : SyncControlTemplate<U, V>
    where U : UpdateArgsTemplate<V>
    where V : DialogArgsTempleate
  {
    #region properties

    /// <summary>
    /// Gets the main window.
    /// </summary>
    /// <value>The main window.</value>
    public Window MainWindow { get; protected set; }

    /// <summary>
    /// Gets or sets the sync control.
    /// </summary>
    /// <value>The sync control.</value>
    protected T SyncControl { get; set; }
    #endregion properties

    #region public methods

    /// <summary>
    /// Update the data.
    /// </summary>
    /// <param name="args">Arguments.</param>
    public void Update(U args)
    {
      // EnterUpdateGui is called before the thread check, so the SyncControl state is entered even
      // if the exception below is thrown.
      this.SyncControl.EnterUpdateGui(args);

      // MainThread.ID must be set on the GTK thread before the first update; -1 means unset.
      if (MainThread.ID < 0)
      {
        throw new Exception("MainThread.ID is not set.");
      }

      if (Thread.CurrentThread.ManagedThreadId == MainThread.ID)
      {
        // On the GTK thread the update runs directly; queueing it and then waiting would block the
        // loop that has to run it.
        this.UpdateInMainThread(args, EventArgs.Empty);
      }
      else
      {
        // From other threads the update is queued to the GTK main loop; the args object goes in as
        // the sender.
        Application.Invoke(
          new EventHandler(
            (sender, e) =>
            {
              this.UpdateInMainThread(args, EventArgs.Empty);
            }));
      }
      // The caller then blocks until LeaveUpdateGui is called at the end of UpdateInMainThread.
      this.SyncControl.WaitForUpdateGuiFinished(args);
    }

    /// <summary>
    /// Updates data in the main GTK thread.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">Event.</param>
    protected void UpdateInMainThread(object sender, EventArgs e)
    {
      // The sender must be the update args; Update always passes them this way.
      U args = (U)sender;

      //This information is for updating the cursor because its an interface function but only concerning 
      //the cursor.
      if (args.CursorState != CursorState.Unchanged)
      {
        Cursor.UpdateCursor(this.MainWindow, args.CursorState);
      }
      //UPDATES SPECIFIC FOR A PROJECT
      this.OtherUpdates(args);

      //If a standard dialog is to be shown then this is to be found in DialogArgs.StandardDialogType
      if (args.DialogArgs.StandardDialogType != StandardDialogType.NoDialog)
      {
        // A modal dialog blocks here, so LeaveUpdateGui, and the waiting caller, wait until the
        // user answers.
        StandardDialog.ShowStandardDialog(this.MainWindow, args.DialogArgs);
      }
      //Release the mutex. 
      this.SyncControl.LeaveUpdateGui(args);
    }

    #endregion public methods

    #region abstract methods

    /// <summary>
    /// Project specific update implementation
    /// </summary>
    /// <param name="args">Arguments.</param>
    protected abstract void OtherUpdates(U args);

    /// <summary>
    /// Also reset data for the next call of InitGuiSyncControl (important if a connection to a scannerclient may break)
    /// </summary>
    /// <param name="main_window">Main window.</param>
    /// <param name="sync_control">Sync control.</param>
    protected abstract void InitGuiSyncControl(Window main_window, T sync_control);

    #endregion abstract methods
  }

  /// <summary>
  /// Provides the main Thread Id if only the gdk-thread is needed to be used.
  /// </summary>
  public static class MainThread
  {
    #region public properties

    /// <summary>
    /// Gets or sets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    /// Do not overwrite the value, it is updated internally.
    public static int ID { get; set;} = -1;

    #endregion public properties
  }
}
