/*
 * Shows a save reminder whose layout comes from an embedded UI definition and stores the user's
 * answer in the dialog arguments. Run creates the object and calls the overridden ShowDialog,
 * which ignores its flag, message type and button parameters.
 */
using Gtk;

using Obrinex.GuiExtensions.Dialog;
using Obrinex.GtkExtensions.WindowIcons;
using I18N = Obrinex.Unix.Catalog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A dialog built from a UI resource that reminds the user to save.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class RemindSaveDialog : StandardDialog {
        /// <summary>
        /// The constructor is private, so instances are created only through Run.
        /// </summary>
        private RemindSaveDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
        }

        protected override void ShowDialog (
                DialogFlags dialog_flag     = DialogFlags.Modal,
                MessageType message_type    = MessageType.Other,
                ButtonsType button_type     = ButtonsType.None
                                           ) {
            var build = new Builder ( I18N.GetUiResourceStream ( "Obrinex.GtkExtensions.StandardDialogs.remind_save_dialog.ui" ) );
            // Autoconnect fills the two Builder.Object fields by matching their names to object
            // ids in the UI definition, so those ids and the field names must stay equal.
            build.Autoconnect ( this );

            remind_saving_dialog.Modal  = true;
            remind_saving_dialog.Parent = Parent;
            remind_saving_dialog.IconList = IconList.GetIconList ( Arg.IconType );
            remind_saving_dialog.Title  = Title;

            if ( Arg.UseMarkup ) {
                remind_message_label.Markup = Message;
            }
            else {
                remind_message_label.Text   = Message;
            }

            // Run blocks until the user answers. The dialog is disposed before the response is
            // converted, and the result reaches the caller only through Arg.Response.
            var response                    = ( ResponseType )remind_saving_dialog.Run();
            remind_saving_dialog.Dispose();

            Arg.Response = Convert ( response );
        }

        [Builder.Object] private Dialog remind_saving_dialog;
        [Builder.Object] private Label remind_message_label;

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new RemindSaveDialog ( parent, arg );
            dlg.ShowDialog();
        }
    }
}
