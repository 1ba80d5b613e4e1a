using Gtk;

using Obrinex.GuiExtensions.Dialog;
using I18N = Obrinex.Unix.Catalog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A question dialog with a check button to suppress it in the future.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class DontShowAgainQuestionDialog : StandardDialog {
        public DontShowAgainQuestionDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            // Replace throws on a null message, so callers must set one even when they want the
            // default.
            DontShowAgainMessage = arg.DontShowAgainMesssage.Replace ( "&", "&#38;" );

            if ( string.IsNullOrEmpty ( DontShowAgainMessage ) ) {
                DontShowAgainMessage = I18N.GetString ( "Do not show this dialog again" );
            }

            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Note" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new DontShowAgainQuestionDialog ( parent, arg );

            // A suppressed question is answered as OK, even though the dialog shows Yes and No
            // buttons.
            if ( dlg.Arg.DontShowAgain ) {
                dlg.Arg.Response = DialogRespnseType.Ok;
                return;
            }

            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo );
        }

        protected override void ExtendDialog ( MessageDialog mdlg ) {
            // The check box cannot take focus, so the keyboard goes to the Yes and No buttons.
            var check = new CheckButton ( DontShowAgainMessage ) { Active = false, CanFocus = false };
            var cb = check;

            mdlg.ContentArea.PackStart ( cb, true, true, 0 );
            cb.Show();
            cb.Toggled += delegate {
                Arg.DontShowAgain = cb.Active;
            };
        }

        private string DontShowAgainMessage { get; set; }
    }
}
