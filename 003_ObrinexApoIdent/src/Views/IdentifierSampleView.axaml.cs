/*
 * Sends text changes from both date text boxes through one shared handler to
 * DateTimeHelpers.OnTextChanged, with a flag that ignores change events raised while a call is
 * running.
 */
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Obrinex.ApoIdent.Helpers;
using Obrinex.ApoIdent.MarkupExtensions;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.ViewModels;

namespace Obrinex.ApoIdent.Views;
public partial class IdentifierSampleView : UserControl
{
    /// <summary>
    /// True while the helper runs, so that any TextChanged raised during that call is ignored.
    /// </summary>
    private bool isUpdating = false;

    public IdentifierSampleView()
    {
        InitializeComponent();

        DeliveryDate.TextChanged += MyTextBox_OnTextInput;
        ExpirationDateTextBox.TextChanged += MyTextBox_OnTextInput;
    }

    private void MyTextBox_OnTextInput(object? sender, TextChangedEventArgs e)
    {
        if (isUpdating)
            return;

        isUpdating = true;
        // The "as" cast passes null if the sender is not a TextBox.
        DateTimeHelpers.OnTextChanged(sender as TextBox);

        isUpdating = false;
    }
}
