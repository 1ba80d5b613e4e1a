/*
 * Avalonia control that hands each text change in its two date boxes to
 * DateTimeHelpers.OnTextChanged, with a single flag guarding against re-entry.
 */
using Avalonia.Controls;
using Obrinex.ApoIdent.Helpers;

namespace Obrinex.ApoIdent.Views;

public partial class QuantifierSampleView : UserControl
{
    bool isUpdating = false;

    public QuantifierSampleView()
    {
        InitializeComponent();
        this.DeliveryDate.TextChanged += MyTextBox_OnTextInput;
        this.ExpirationDateTextBox.TextChanged += MyTextBox_OnTextInput;

    }

    private void MyTextBox_OnTextInput(object? sender, TextChangedEventArgs e)
    {
        if (isUpdating)
        {
            return;
        }

        // Set before the helper runs so that any TextChanged raised by its own edits returns early
        // instead of recursing.
        isUpdating = true;
        DateTimeHelpers.OnTextChanged(sender as TextBox);
        isUpdating = false;
    }
}
