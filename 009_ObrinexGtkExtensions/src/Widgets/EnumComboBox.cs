/*
 * Fills a text combo box with the translated names of the enum T and maps the user's choice back
 * to an enum value. The constructor collects singular names, optionally sorted by translated text,
 * and plural names, then fills the rows. Row order is the enumeration order of StringValues, which
 * ChangeSelection relies on to turn a value into a row index. GtkIsUpdating is set around
 * programmatic updates, so OnComboBoxChanged raises SelectionChanged only for other changes.
 */
using Gtk;
using I18N = Obrinex.Unix.Catalog;

using Obrinex.Common.I18n;
using System;
using System.Collections.Generic;

namespace Obrinex.GtkExtensions.Widgets {

    /// <summary>
    /// Fills an Gtk.ComboBoxText object with translated enum strings.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class EnumComboBox<T> {

        private bool is_plural;
        /// <summary>
        /// Boxed enum value of the selected row; it is null until a row is chosen or CurrentItem is
        /// set.
        /// </summary>
        private Object current_item;
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Creates the Gtk.ComboBoxText and fills it with the translated strings of T.
        /// </summary>
        public EnumComboBox ( bool sort_items = false ) {
            EnumType = typeof ( T );
            StringValues = new Dictionary<Enum, string>();
            PluralStringValues = new Dictionary<Enum, string>();
            GtkComboBox = new ComboBoxText();
            GtkStore = ( ListStore )GtkComboBox.Model;
            GtkComboBox.Changed += OnComboBoxChanged;
            InitI18NStrings ( sort_items );
            InitI18NPluralStrings();
            FillComboBox();
        }

        private void InitI18NStrings ( bool sort_items ) {
            var item_list = new List<string>();
            foreach ( Enum enum_value in EnumType.GetEnumValues() ) {
                item_list.Add ( I18NEnumExtension.xGetI18nString ( enum_value, false ) );
            }

            if ( sort_items ) {
                item_list.Sort();
            }

            foreach ( string enum_item in item_list ) {
                // Keys come from parsing each translated string back to its enum value, so two
                // members that parse to the same key make Add throw.
                StringValues.Add ( I18NEnumExtension.xParseToI18nEnum ( enum_item, EnumType ), enum_item );
            }
        }

        private void InitI18NPluralStrings() {
            // Any failure while fetching a plural name empties the whole table, and an empty table
            // is what marks plural names as unsupported.
            try {
                foreach ( Enum enumitem in StringValues.Keys ) {
                    PluralStringValues.Add ( enumitem, I18NEnumExtension.xGetI18nString ( enumitem, true ) );
                }
            }
            catch ( Exception ) {
                PluralStringValues.Clear();
            }
        }

        private void FillComboBox() {

            // Raised when plural names are requested but the plural table is empty.
            if ( IsPlural && PluralStringValues.Count == 0 ) {
                throw new System.Exception ( string.Format ( I18N.GetString ( "Plural string isn't supported by {0}." +
                                                                              " Please use the I18NEnumGetPluralString-Attribute." ), EnumType ) );
            }

            // Changed events fired while the rows are rebuilt are ignored because of this flag.
            GtkIsUpdating = true;
            GtkStore.Clear();

            if ( IsPlural ) {
                foreach ( string plural_item in PluralStringValues.Values ) {
                    GtkComboBox.AppendText ( plural_item );
                }
            }
            else {
                foreach ( string item in StringValues.Values ) {
                    GtkComboBox.AppendText ( item );
                }
            }

            GtkIsUpdating = false;
        }

        private void ChangeComboBoxEntries() {

            // Rows are overwritten in place by index, so the active row stays selected. With an
            // empty plural table the list is empty and the rows keep their singular text.
            var list = new List<string> ( StringValues.Values );
            if ( IsPlural ) {
                list = new List<string> ( PluralStringValues.Values );
            }

            for ( int i = 0; i < list.Count; ++i ) {
                GtkStore.IterNthChild ( out var pos, i );
                GtkStore.SetValue ( pos, 0, list[i] );
            }
        }

        private void OnComboBoxChanged ( object sender, EventArgs e ) {

            if ( GtkIsUpdating ) {
                return;
            }

            // The active row's text is parsed back to its enum value.
            current_item = I18NEnumExtension.xParseToI18nEnum ( GtkComboBox.ActiveText, EnumType );
            SelectionChanged?.Invoke ( this, EventArgs.Empty );
        }

        private void ChangeSelection() {
            GtkIsUpdating = true;

            // don't use uint because ComboBox.Active takes -1 for not active
            int index = -1;
            // Example: if current_item is the third key, index counts 0, 1, 2 and the third row
            // becomes active; with no keys it stays -1, which clears the selection.
            foreach ( Enum enum_item in StringValues.Keys ) {
                ++index;
                if ( enum_item.Equals ( current_item ) ) {
                    break;
                }
            }

            GtkComboBox.Active = index;
            GtkIsUpdating = false;
        }

        public bool IsPlural {
            private get {
                return is_plural;
            }
            set {
                if ( is_plural == value ) {
                    return;
                }
                // Switching only relabels the existing rows; it does not go through FillComboBox,
                // so the unsupported-plural exception is not raised here.
                is_plural = value;
                ChangeComboBoxEntries();
            }
        }

        public T CurrentItem {
            get {
                return ( T ) current_item;
            }
            set {

                // Equal values return early, so no selection update and no flag change happen.
                if ( ( ( T ) current_item ).Equals ( value ) ) {
                    return;
                }

                current_item = value;
                ChangeSelection();
            }
        }

        public ComboBoxText GtkComboBox { get; private set; }
        private ListStore GtkStore { get; set; }
        private bool GtkIsUpdating { get; set; }
        private Type EnumType { get; set; }

        private Dictionary<Enum, string> StringValues { get; set; }
        private Dictionary<Enum, string> PluralStringValues { get; set; }
    }
}
