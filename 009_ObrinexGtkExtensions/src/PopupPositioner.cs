/*
 * Places a popup just below a given widget on screen, moving it left or above the widget when it
 * would run past the screen edge. Show first walks both widgets up to their top-level windows and
 * keeps them in two static properties shared by every call. It then turns the widget's origin into
 * screen coordinates, shows the popup so its size is known, and finally moves the popup's
 * top-level window.
 */
using Gtk;

namespace Obrinex.GtkExtensions {

    /// <summary>
    /// Show a Popup, and set its position.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class PopupPositioner {
        /// <summary>
        /// Offsets are added in the normal case and subtracted on an axis where the popup had to be
        /// moved back inside the screen, so they are mirrored on that axis.
        /// </summary>
        public static void Show ( Widget popup, Widget position_widget, bool adapt_width, int x_offset = 0, int y_offset = 0 ) {

            SetWidgetRootWindow ( position_widget );
            SetPopupWindow ( popup );

            if ( adapt_width ) {
                PopupRootWindow.WidthRequest = position_widget.Allocation.Width;
            }

            // Without a realized GdkWindow the window's screen origin cannot be read, so the popup
            // is not shown; the width request set above still stays.
            if ( WidgetRootWindow.Window == null ) {
                return;
            }

            int screen_width            = WidgetRootWindow.Screen.Width;
            int screen_height           = WidgetRootWindow.Screen.Height;

            // The widget's origin relative to its top-level plus that window's screen origin gives
            // screen coordinates; adding the widget height puts the popup's top edge at the
            // widget's bottom edge.
            position_widget.TranslateCoordinates ( WidgetRootWindow, 0, 0, out int x, out int y );
            WidgetRootWindow.Window.GetPosition ( out int window_xorigin, out int window_yorigin );
            x                           += window_xorigin;
            y                           += window_yorigin + position_widget.Allocation.Height;

            if ( popup is Menu popup_menu ) {
                popup_menu.ShowAll();
                popup_menu.Popup();
            }

            // Showing the popup before the checks below makes its Allocation hold the real size.
            PopupRootWindow.ShowAll();

            bool  invert_x_offset      = true;
            bool  invert_y_offset      = true;

            /*
             * Check if the popup exceeds the desktop screen - invert it around the control which
             * shows it, and move it by its height or wideth.
             */
            if ( x + PopupRootWindow.Allocation.Width > screen_width ) {
                // Example: screen width 1920, x 1800, popup width 300; 2100 exceeds 1920, so x
                // becomes 1620 and the popup ends at the screen edge.
                x                      = screen_width - PopupRootWindow.Allocation.Width;
                invert_x_offset        = false;
            }

            if ( y + PopupRootWindow.Allocation.Height > screen_height ) {
                // Moves the popup above the widget: with y 1030 after the widget height 30 was
                // added, popup height 200 and screen height 1080, y becomes 1030 - 30 - 200 = 800.
                y                      = y - position_widget.Allocation.Height - PopupRootWindow.Allocation.Height;
                invert_y_offset        = false;
            }

            PopupRootWindow.Move ( x + ( invert_x_offset ? x_offset : -x_offset ),
                                   y + ( invert_y_offset ? y_offset : -y_offset ) );
        }

        /// <summary>
        /// Recurses to the topmost parent; that widget is stored only if it is a Window, otherwise
        /// the property becomes null.
        /// </summary>
        private static void SetWidgetRootWindow ( Widget widget ) {

            if ( widget.Parent == null ) {
                WidgetRootWindow = widget as Window;
                return;
            }

            SetWidgetRootWindow ( widget.Parent );
        }

        private static void SetPopupWindow ( Widget widget ) {

            if ( widget.Parent == null ) {
                PopupRootWindow = widget as Window;
                return;
            }

            SetPopupWindow ( widget.Parent );
        }

        private static Window WidgetRootWindow { get; set; }
        private static Window PopupRootWindow { get; set; }
    }
}
