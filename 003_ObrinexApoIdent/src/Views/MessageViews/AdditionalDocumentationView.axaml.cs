/*
 * Avalonia user control whose visual content is defined in its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Obrinex.ApoIdent.Views.MessageViews;

/// <inheritdoc />
public partial class AdditionalDocumentationView : UserControl
{
    /// <inheritdoc />
    public AdditionalDocumentationView()
    {
        // Loads the markup's content; the controls it declares exist only after this call.
        InitializeComponent();
    }
}
