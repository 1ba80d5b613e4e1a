using Gtk;
using I18N = Obrinex.Unix.Catalog;

using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A modal error dialog with an Ok button.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class ErrorDialog : StandardDialog {
        /// <summary>
        /// Shared footer appended to error messages that need a support hint. Translated once, when
        /// the class is first used.
        /// </summary>
        public static readonly string ServiceForRepeatedError =
            I18N.GetString ( "\n\nIf the problem persists, please consult your distributor or Obrinex customer support:\nE-mail: support@vendor.example\nPhone: +00 000 000 000 0" );

        protected ErrorDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            // ErrorDialogWithHelp adds the footer here, also for the ErrorDialogWithHelp class.
            if ( arg.StandardDialogType == StandardDialogType.ErrorDialogWithHelp ) {
                Message += ServiceForRepeatedError;
            }

            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Error" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new ErrorDialog ( parent, arg );
            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Error, ButtonsType.Ok );
        }
    }
}
