using Gtk;
using I18N = Obrinex.Unix.Catalog;

using Obrinex.GuiExtensions.Dialog;

namespace Obrinex.GtkExtensions.StandardDialogs {

    /// <summary>
    /// A modal question dialog with Yes and No buttons.
    ///
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class QuestionDialog : StandardDialog {

        /// <summary>
        /// Public, unlike the other constructors, so it can be created directly. The default title
        /// applies only when none is given.
        /// </summary>
        public QuestionDialog ( Window parent, DialogArgsTempleate arg ) : base ( parent, arg ) {
            if ( string.IsNullOrEmpty ( Title ) ) {
                Title = I18N.GetString ( "Question" );
            }
        }

        public static void Run ( Window parent, DialogArgsTempleate arg ) {
            var dlg = new QuestionDialog ( parent, arg );
            dlg.ShowDialog ( DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo );
        }
    }
}
