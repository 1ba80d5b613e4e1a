using Gtk;
using I18N = Obrinex.Unix.Catalog;

using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A modal error dialog with Yes and No buttons.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class ErrorDialogWithQuestion : StandardDialog {
        /// <summary>
        /// Only supplies a default title; Yes and No come from the ShowDialog call in Run.
        /// </summary>
        protected ErrorDialogWithQuestion ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Error" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new ErrorDialogWithQuestion ( parent, arg );
            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Error, ButtonsType.YesNo );
        }
    }
}
