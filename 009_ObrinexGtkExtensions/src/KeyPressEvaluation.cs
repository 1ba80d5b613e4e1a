using Gtk;

namespace Obrinex.GtkExtensions {
    /// <summary>
    /// Do not show anything for a keypressed event which is called from a connected scanner.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class KeyPressEvaluation {

        /// <summary>
        /// Average time in milliseconds allowed per key between the start key and Return for the
        /// input to count as a scan.
        /// </summary>
        private const uint MAX_SCAN_TIME = 50;

        /// <summary>
        /// The keypress events are answered before others.
        /// </summary>
        [GLib.ConnectBefore]
        public static void OnKeyOrScanPressed ( object sender, KeyPressEventArgs e ) {
            // Returning true stops further handling, so a Return ending a scan does not reach the
            // widget's own handlers.
            e.RetVal = IsReturnFromScanner ( e );
        }

        /// <summary>
        /// A scan is the start key, then some keys, then Return. With a start at 1000 ms, 9 counted
        /// keys and Return at 1300 ms, the average is 300/9 = 33, below 50, so the Return is taken
        /// as a scan.
        /// </summary>
        public static bool IsReturnFromScanner ( KeyPressEventArgs e ) {

            if ( e.Event.Key == ScannStartKey ) {
                StartScanTime   = e.Event.Time;
                ScannerCounter  = 1;
            }

            if ( e.Event.Key == Gdk.Key.Return ) {
                EndScanTime = e.Event.Time;
                // Unsigned arithmetic: if Return arrives without a start key seen since the time
                // wrapped, the difference wraps to a large value and the Return is passed through.
                if ( ( EndScanTime - StartScanTime ) / ScannerCounter < MAX_SCAN_TIME ) {
                    return true;
                }
            }
            else {
                // Counts every key that is not Return, the start key included, so the counter is
                // at least 2 before a following Return.
                ScannerCounter++;
            }

            return false;
        }

        public static Gdk.Key ScannStartKey { get; set; } = Gdk.Key.numbersign;
        private static uint StartScanTime { get; set; } = 0;
        private static uint EndScanTime { get; set; } = 0;
        private static uint ScannerCounter { get; set; } = 1;
    }
}
