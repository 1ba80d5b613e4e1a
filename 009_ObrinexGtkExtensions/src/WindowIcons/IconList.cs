using Gdk;

namespace Obrinex.GtkExtensions.WindowIcons {

    /// <summary>
    /// Get the right icons for an error or message dialog.
    ///
    /// This file is formatted with Artistic Style 3.4. Use the following command line
    /// options: --style=allman --indent=spaces=4 -S -N -L -p -U -M132
    /// </summary>
    public static class IconList  {
        /// <summary>
        /// Icons are loaded lazily and cached per type. An unset type (0) falls back to Warning.
        /// </summary>
        public static Pixbuf[] GetIconList ( GuiExtensions.Dialog.IconType icon_type ) {

            if ( icon_type == 0 ) {
                icon_type = GuiExtensions.Dialog.IconType.Warning;
            }

            if ( ! Lists.ContainsKey ( icon_type ) ) {
                InitFinderIconForWindow ( icon_type );
            }

            return Lists[icon_type];
        }

        private static void InitFinderIconForWindow ( GuiExtensions.Dialog.IconType icon_type ) {

            // The type name is appended directly, giving names such as
            // "...Icons.Warning16x16.png". All five sizes must be embedded, or the Pixbuf
            // constructor throws.
            string resource_name = "Obrinex.GtkExtensions.WindowIcons.Icons." + icon_type;
            string[] extensions = new string[] { "16x16.png", "32x32.png", "48x48.png", "64x64.png", "128x128.png" };
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The array is added before loading, so a failed load leaves a partly null entry that
            // later calls return without retrying.
            Lists.Add ( icon_type, new Pixbuf[extensions.Length] );

            for ( int i = 0; i < extensions.Length; i++ ) {
                var complete_resource = resource_name + extensions[i];
                Lists[icon_type][i] = new Pixbuf ( assembly, complete_resource );
            }
        }

        private static System.Collections.Generic.Dictionary<GuiExtensions.Dialog.IconType, Pixbuf[]> Lists { get; set; } = new System.Collections.Generic.Dictionary<GuiExtensions.Dialog.IconType, Pixbuf[]>();
    }
}
