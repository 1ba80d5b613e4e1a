using Gtk;
using I18N = Obrinex.Unix.Catalog;

using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A modal info dialog with an Ok button.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class InfoDialog : StandardDialog {

        /// <summary>
        /// The default title applies only when the arguments leave it empty.
        /// </summary>
        protected InfoDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Info" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new InfoDialog ( parent, arg );
            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Info, ButtonsType.Ok );
        }
    }
}
