using Gtk;

using Obrinex.GuiExtensions.Dialog;
using Obrinex.GtkExtensions.Widgets;
using I18N = Obrinex.Unix.Catalog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// An error dialog with a link for further information.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class ErrorDialogWithHelp : ErrorDialog {

        /// <summary>
        /// The base constructor appends the support footer for this dialog type.
        /// </summary>
        protected ErrorDialogWithHelp ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
        }

        protected override void ExtendDialog ( MessageDialog dialog ) {
            var label = new Label ( I18N.GetString ( "Show further information" ) ) { Xalign = 1, Yalign = 0.5f };
            var align = new Alignment ( 0, 0, 1, 1 );
            align.Add ( label );
            var popup_link = new LinkLabel ( label );
            dialog.ContentArea.PackStart ( align, true, true, 0 );
            align.Show();
            // Hides the dialog before calling the handler so that the handler can open its own
            // window. Arg.EventHandler must be set, or the click throws.
            popup_link.Clicked += ( o, e ) => {
                dialog.Hide();
                Arg.EventHandler ( Arg.EventHandlerObject, Arg.EventHandlerEventArgs );
                dialog.Dispose();
            };
        }

        public new static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new ErrorDialogWithHelp ( parent, arg );
            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Error, ButtonsType.Ok );
        }
    }
}
