/*
 * Wraps a container in a scrolled window and turns on scrollbars when the top-level window asks
 * for more space than fits on the screen. The constructor stores the containers and finds the
 * top-level window once. Each SetScrollBars call then inserts the scrolled window if it is not
 * there yet and compares the window's requested size against 90 percent of the screen. A scrollbar
 * policy only ever moves from Automatic to Always, so each direction is switched at most once over
 * the object's life.
 */
using Gtk;

namespace Obrinex.GtkExtensions {

    /// <summary>
    /// Check if a top level window doesn't fit to the desktop and set automatically a Gtk.ScolledWindow.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public class ScrolledWindowSetter {

        /// <param name="adjustable_container">Into this container a ScrolledWindow should be included.</param>
        /// <param name="scalable_container">Optionally a container which should be scaled in X or Y direction by the ScrolledWindow.</param>
        public ScrolledWindowSetter ( Container adjustable_container, Alignment scalable_container = null ) {
            AdjustableContainer = adjustable_container;
            ScalableContainer = scalable_container;
            // Must run after the containers are stored, because the search starts at the
            // adjustable container.
            FindMainWindow();
        }

        public void SetScrollBars() {
            CheckForSettingScrolledWindow();
        }

        private void FindMainWindow() {

            // Climbs parents until one has none; MainWindow becomes null if that topmost widget is
            // not a Window.
            var widget = (Widget)AdjustableContainer;

            while ( true ) {

                if ( widget.Parent == null ) {
                    MainWindow = widget as Window;
                    break;
                }

                widget = widget.Parent;
            }
        }

        private void AddScrolledWindow() {

            // The scrolled window is built only once; later calls keep the existing one.
            if ( ScrolledWindow != null ) {
                return;
            }

            // The container is taken out of its parent, put into a viewport inside a new scrolled
            // window, and that scrolled window is added back to the same parent, so the adjustable
            // container must already sit in a Container.
            var container = ( AdjustableContainer.Parent as Container );
            container.Remove ( AdjustableContainer );

            var viewport = new Viewport();
            viewport.ShadowType = ShadowType.None;
            viewport.Add ( AdjustableContainer );

            var scrolled_window             = new ScrolledWindow();
            scrolled_window.HscrollbarPolicy    = PolicyType.Automatic;
            scrolled_window.VscrollbarPolicy    = PolicyType.Automatic;
            scrolled_window.Add ( viewport );
            scrolled_window.ShadowType      = ShadowType.None;

            container.Add ( scrolled_window );

            ScrolledWindow = scrolled_window;
            ScrolledWindow.ShowAll();
        }

        private void CheckForSettingScrolledWindow() {

            var needed_size             = MainWindow.SizeRequest();
            // The width is divided by the monitor count, treating the screen as equal monitors
            // side by side: a screen 3840 wide with 2 monitors gives 3840 / 2 = 1920, times 0.9 =
            // 1728. The integer division happens before the scaling.
            var max_width               = (int)( MainWindow.Screen.Width / MainWindow.Screen.NMonitors * 0.9 );
            var max_height              = (int)( MainWindow.Screen.Height * 0.9 );

            AddScrolledWindow();
            // True only while neither policy has been set to Always, so the window is maximized
            // only in the first call that switches a scrollbar.
            bool first = ScrolledWindow.HscrollbarPolicy == PolicyType.Automatic && ScrolledWindow.VscrollbarPolicy == PolicyType.Automatic;

            if ( ScrolledWindow.HscrollbarPolicy == PolicyType.Automatic && needed_size.Width > max_width ) {
                ScrolledWindow.HscrollbarPolicy = PolicyType.Always;
                if ( first && MaximizeBySettingScrolledWindow ) {
                    MainWindow.Maximize();
                }
                if ( ScalableContainer != null ) {
                    // A scale of 1 lets the alignment's child fill the available width instead of
                    // keeping its requested size.
                    ScalableContainer.Xscale = 1;
                }
            }

            if ( ScrolledWindow.VscrollbarPolicy == PolicyType.Automatic && needed_size.Height > max_height ) {
                ScrolledWindow.VscrollbarPolicy = PolicyType.Always;
                if ( first && MaximizeBySettingScrolledWindow ) {
                    MainWindow.Maximize();
                }
                if ( ScalableContainer != null ) {
                    ScalableContainer.Yscale = 1;
                }
            }
        }

        private Window MainWindow { get; set; }
        private Container AdjustableContainer { get; set; }
        private Alignment ScalableContainer { get; set; }
        public bool SettingScolledWindowAllowed { private get; set; }
        private ScrolledWindow ScrolledWindow { get; set; }
        public bool MaximizeBySettingScrolledWindow { private get; set; }
    }
}
