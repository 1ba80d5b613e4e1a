using Gtk;

using Obrinex.GuiExtensions.Dialog;
using I18N = Obrinex.Unix.Catalog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// An info dialog with a check button to suppress it in the future.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class DontShowAgainInfoDialog : StandardDialog {
        public DontShowAgainInfoDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            // Escapes "&" because the check button text may be read as markup.
            // DontShowAgainMesssage must not be null; the replacement runs before the empty check.
            DontShowAgainMessage = arg.DontShowAgainMesssage.Replace ( "&", "&#38;" );

            if ( string.IsNullOrEmpty ( DontShowAgainMessage ) ) {
                DontShowAgainMessage = I18N.GetString ( "Do not show this dialog again" );
            }

            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Note" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new DontShowAgainInfoDialog ( parent, arg );

            // If suppressed earlier, OK is reported without showing anything, so callers always
            // get a response.
            if ( dlg.Arg.DontShowAgain ) {
                dlg.Arg.Response = DialogRespnseType.Ok;
                return;
            }

            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Info, ButtonsType.Ok );
        }

        protected override void ExtendDialog ( MessageDialog message_dialog ) {
            // CanFocus is false so that Return reaches the OK button and does not toggle the check
            // box.
            var check = new CheckButton ( DontShowAgainMessage ) { Active = false, CanFocus = false };
            var check_button = check;

            message_dialog.ContentArea.PackStart ( check_button, true, true, 0 );
            check_button.Show();
            // The flag follows every toggle, so the last state when the dialog closes is the one
            // saved.
            check_button.Toggled += delegate {
                Arg.DontShowAgain = check_button.Active;
            };
        }

        private string DontShowAgainMessage { get; set; }
    }
}
