using System;
using Gtk;

namespace Obrinex.GtkExtensions {

    /// <summary>
    /// Provide helpers for Gtk Comboboxes.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class ComboboxHelper {
        /// <summary>
        /// Selects the first row whose column 0 equals text. If no row matches, the active entry is
        /// left unchanged. The model must be a ListStore, or the cast throws.
        /// </summary>
        public static void SelectText ( ComboBox combo_box, String text ) {

            var store = (ListStore)(combo_box.Model);
            for ( int i = 0; i < store.IterNChildren(); i++ ) {
                store.IterNthChild ( out TreeIter iter, i );
                // Compares column 0 of the model as a string, so every row must hold a string
                // there.
                if ( (String)combo_box.Model.GetValue ( iter, 0 ) == text ) {
                    combo_box.SetActiveIter ( iter );
                    return;
                }
            }
        }
    }
}
