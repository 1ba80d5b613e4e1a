namespace Obrinex.GtkExtensions.StandardDialogs
{
  using System.Diagnostics.CodeAnalysis;
  using System;
  using Gtk;
  using GLib;

  using GuiExtensions.Dialog;

  using Obrinex.GtkExtensions;
  using Obrinex.GtkExtensions.WindowIcons;
  using Obrinex.Unix;

  /// <summary>
  /// Standardized dialog class.
  /// </summary>
  public abstract class StandardDialog
  {
    #region properties

    /// <summary>
    /// Dialog settings
    /// </summary>
    protected DialogArgsTempleate Arg { get; set; }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    protected string Title { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>The message.</value>
    protected string Message { get; set; }

    /// <summary>
    /// The main window which owns the dialog
    /// </summary>
    protected Window Parent { get; set; }
    #endregion properties

    #region constructors/destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="StandardDialog"/> class.
    /// </summary>
    /// <param name="window">Window.</param>
    /// <param name="arg">Argument.</param>
    protected StandardDialog(Window window, DialogArgsTempleate arg)
    {
      this.Parent = window;
      this.Arg = arg;
      // Only ampersands are escaped, so a message containing '&' still parses when UseMarkup is
      // on; other markup characters pass through unchanged.
      this.Message = arg.Message.Replace("&", "&#38;");
      this.Title = arg.Title.Replace("&", "&#38;");
    }
    #endregion constructors/destructors

    /// <summary>
    /// Shows the dialog.
    /// </summary>
    /// <param name="dialog_flag">Dialog flag.</param>
    /// <param name="message_type">Message type.</param>
    /// <param name="button_type">Button type.</param>
    protected virtual void ShowDialog(DialogFlags dialog_flag = DialogFlags.Modal, MessageType message_type = MessageType.Other, ButtonsType button_type = ButtonsType.None)
    {
      // The using block disposes the dialog after Run returns, so a subclass must not keep the
      // instance from ExtendDialog.
      using (MessageDialog dialog = new MessageDialog(this.Parent, dialog_flag, message_type, button_type, this.Message))
      {
        dialog.UseMarkup = this.Arg.UseMarkup;

        //Unterklasse kann Dialog erweitern
        this.ExtendDialog(dialog);
        // The title is set after ExtendDialog, so a title a subclass sets there is overwritten by
        // this.Title.
        dialog.Title = this.Title;
        ResponseType resp_type = ResponseType.None;

        // does not work on Ubuntu+Unity, I don't know why; on machines without Unity this parameter must be set
        dialog.WindowPosition = WindowPosition.CenterOnParent;

        // A timeout of zero or less means the dialog stays open until the user answers.
        if (this.Arg.TimeOutMilliSeconds > 0)
        {
          // Returning false makes GLib run this callback once; destroying the dialog ends Run with
          // a response that is not one of the button responses.
          GLib.Timeout.Add(this.Arg.TimeOutMilliSeconds, delegate { dialog.Destroy(); return false; });
        }

        dialog.IconList = IconList.GetIconList(this.Arg.IconType);

        // Run blocks in a nested main loop until a response arrives, so this must be called on the
        // GTK thread.
        resp_type = (ResponseType)dialog.Run();
        this.Arg.Response = Convert(resp_type);
      }
    }

    /// <summary>
    /// Extends the dialog.
    /// </summary>
    /// <param name="mdlg">Mdlg.</param>
    protected virtual void ExtendDialog(MessageDialog mdlg)
    {
      //Klasse kann Dialog erweitern, muss aber nicht
    }

    /// <summary>
    /// Convert Gtk.ResponseType into DialogRespnseType.
    /// </summary>
    /// <returns>The convert.</returns>
    /// <param name="response">Response.</param>
    public static DialogRespnseType Convert(Gtk.ResponseType response)
    {
      // Responses not listed below, including None from a timed-out dialog, map to Unknown.
      DialogRespnseType resp = DialogRespnseType.Unknown;
      switch (response)
      {
        case ResponseType.No: { resp = DialogRespnseType.No; break; }
        case ResponseType.Ok: { resp = DialogRespnseType.Ok; break; }
        case ResponseType.Yes: { resp = DialogRespnseType.ResponseYes; break; }
        case ResponseType.Cancel: { resp = DialogRespnseType.ResponseCancel; break; }
        // Apply is reported as Close, not as a separate answer.
        case ResponseType.Apply: { resp = DialogRespnseType.ResponseClose; break; }
        case ResponseType.DeleteEvent: { resp = DialogRespnseType.Delete; break; }
      }

      return resp;
    }

    /// <summary>
    /// Instantiates any standard dialog
    /// </summary>
    public static void ShowStandardDialog(Window parent, DialogArgsTempleate arg)
    {
      // NoDialog and unlisted types show nothing, but the console output below still runs.
      switch (arg.StandardDialogType)
      {
        case StandardDialogType.ErrorDialog:
        case StandardDialogType.FatalErrorDialog: { ErrorDialog.Run(parent, arg); } break;
        case StandardDialogType.ErrorDialogWithHelp: { ErrorDialogWithHelp.Run(parent, arg); } break;
        case StandardDialogType.ErrorDialogWithQuestion: { ErrorDialogWithQuestion.Run(parent, arg); } break;
        case StandardDialogType.InfoDialog: { InfoDialog.Run(parent, arg); } break;
        case StandardDialogType.WarningDialog: { WarningDialog.Run(parent, arg); } break;
        case StandardDialogType.QuestionDialog: { QuestionDialog.Run(parent, arg); } break;
        case StandardDialogType.DontShowAgainQuestionDialog: { DontShowAgainQuestionDialog.Run(parent, arg); } break;
        case StandardDialogType.DontShowAgainInfoDialog: { DontShowAgainInfoDialog.Run(parent, arg); } break;
        case StandardDialogType.RemindSaveDialog: { RemindSaveDialog.Run(parent, arg); } break;
      }

      // The message is written after the dialog closes, so it appears only once the user has
      // answered.
      if (arg.WriteErrorToConsole)
      {
        string warning = arg.CompleteErrorMessage;
        if (string.IsNullOrEmpty(warning) == false)
        {
          Console.WriteLine(warning);
        }
      }
    }
  }
}
