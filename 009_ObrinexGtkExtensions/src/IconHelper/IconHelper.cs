namespace Obrinex.GtkExtensions.IconHelper
{
  using System.Reflection;
  using Gdk;
  using Gtk;

  /// <summary>
  /// Icon helper.
  /// </summary>
  public static class IconHelper
  {
    /// <summary>
    /// Icon resource path.
    /// </summary>
    private const string ICON_RESOURCE_PATH = "Obrinex.GtkExtensions.IconHelper.Icons.";

    /// <summary>
    /// Assembly.
    /// </summary>
    private static readonly Assembly ASSEMBLY = Assembly.GetExecutingAssembly();

    /// <summary>
    /// Gets the pixbuf.
    /// </summary>
    /// <returns>The pixbuf.</returns>
    /// <param name="state">State.</param>
    /// <param name="icon_width">Icon width.</param>
    /// <param name="icon_height">Icon height.</param>
    public static Pixbuf GetPixbuf(AnimationState state, int icon_width = 150, int icon_height = 150)
    {
      // The resource name is built from the enum member's name, so each AnimationState needs an
      // embedded PNG with that exact name, or loading fails.
      return new Pixbuf(IconHelper.ASSEMBLY, $"{IconHelper.ICON_RESOURCE_PATH}{state}.png", icon_width, icon_height);
    }

    /// <summary>
    /// Gets the image.
    /// </summary>
    /// <returns>The image.</returns>
    /// <param name="state">State.</param>
    /// <param name="icon_width">Icon width.</param>
    /// <param name="icon_height">Icon height.</param>
    public static Image GetImage(AnimationState state, int icon_width = 150, int icon_height = 150)
    {
      // Each call decodes a new pixbuf; there is no caching.
      return new Image(IconHelper.GetPixbuf(state, icon_width, icon_height));
    }
  }
}
