/*
 * Swaps the whole view's cursor to a wait cursor while the save button is disabled, and back to
 * the default cursor once it is enabled again.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;

namespace Obrinex.ApoIdent.Views
{
    public partial class DataBackupView : UserControl
    {
        public DataBackupView()
        {
            this.InitializeComponent();

            this.DataBackupSaveButton.PropertyChanged += this.OnDataBackupSaveButtonPropertyChanged;
        }


        private void OnDataBackupSaveButtonPropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            // Every other property change raised by the button is ignored here.
            if (sender is Button button && e.Property == InputElement.IsEnabledProperty)
                this.Cursor = button.IsEnabled ? Cursor.Default : new Cursor(StandardCursorType.Wait);
        }
    }
}
