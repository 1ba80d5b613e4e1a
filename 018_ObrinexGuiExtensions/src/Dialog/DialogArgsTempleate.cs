using System;

namespace Obrinex.GuiExtensions.Dialog
{
    /// <summary>
    /// What a standard dialog shows and, after it closed, the user's answer.
    /// </summary>
    public class DialogArgsTempleate
    {
        public StandardDialogType StandardDialogType { get; set; } = StandardDialogType.NoDialog;

        public string Title { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Message and title are Pango markup.
        /// </summary>
        public bool UseMarkup { get; set; }

        public IconType IconType { get; set; }

        public Exception Exception { get; set; }

        /// <summary>
        /// After the dialog closed, CompleteErrorMessage is written to the console.
        /// </summary>
        public bool WriteErrorToConsole { get; set; }

        /// <summary>
        /// The message followed by the exception, if any; empty when both are missing.
        /// </summary>
        public string CompleteErrorMessage
        {
            get
            {
                if (Exception == null)
                    return Message ?? string.Empty;

                return string.IsNullOrEmpty(Message) ? Exception.ToString() : Message + Environment.NewLine + Exception;
            }
        }

        /// <summary>
        /// The dialog closes itself after this time; 0 keeps it open until answered.
        /// </summary>
        public uint TimeOutMilliSeconds { get; set; }

        /// <summary>
        /// Name of the part that asked for the dialog.
        /// </summary>
        public string Sender { get; set; } = string.Empty;

        public string DontShowAgainMesssage { get; set; } = string.Empty;

        /// <summary>
        /// State of the dialog's "don't show again" check box.
        /// </summary>
        public bool DontShowAgain { get; set; }

        /// <summary>
        /// Called with EventHandlerObject and EventHandlerEventArgs by the dialog's help button.
        /// </summary>
        public EventHandler EventHandler { get; set; }

        public object EventHandlerObject { get; set; }

        public EventArgs EventHandlerEventArgs { get; set; } = EventArgs.Empty;

        public DialogRespnseType Response { get; set; } = DialogRespnseType.None;
    }
}
