using Gdk;
using Gtk;

namespace Obrinex.GtkExtensions.Widgets {

    /// <summary>
    /// This file is formatted with Artistic Style 3.7. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class WidgetColor {
        /// <summary>
        /// Walks containers recursively and colors every Label found. Widgets that are neither a
        /// Label nor a Container are ignored.
        /// </summary>
        public static void SetFontColor ( Widget widget, Color color ) {

            var label = widget as Label;

            if ( label is null ) {
                var container = widget as Container;
                if ( container is null ) {
                    return;
                }
                foreach ( Widget child in container.Children ) {
                    SetFontColor ( child, color );
                }
            }

            // set the color only for enabled/normal widgets
            if ( label != null ) {
                // Only the Normal state is changed, so insensitive labels keep the theme color.
                label.ModifyFg ( StateType.Normal, color );
            }
        }
    }
}
