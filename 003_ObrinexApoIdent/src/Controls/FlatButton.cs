using Avalonia;
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Controls;

/// <summary>
/// A Button that adds only an IconSource string property for templates and styles.
/// </summary>
public class FlatButton : Button
{
    /// <summary>
    /// Defines the <see cref="IconSource"/> property.
    /// </summary>
    public static readonly StyledProperty<string> IconSourceProperty =
        AvaloniaProperty.Register<FlatButton, string>(nameof(IconSource), string.Empty);

    /// <summary>
    /// Gets or sets the icon shown in the button.
    /// </summary>
    public string IconSource
    {
        get => GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }
}
