/*
 * Once the control loads, waits half a second and then gives keyboard focus to the
 * new-profile-name text box.
 */
using Avalonia.Controls;
using Avalonia.Threading;

namespace Obrinex.ApoIdent.Views.Settings
{
    public partial class RenameUserConfigView : UserControl
    {
        public RenameUserConfigView()
        {
            InitializeComponent();
        }

        protected override async void OnLoaded(Avalonia.Interactivity.RoutedEventArgs event_args)
        {
            base.OnLoaded(event_args);

            await System.Threading.Tasks.Task.Delay(500);

            // Background priority runs the focus call after pending layout and render work.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => NewProfileNameTextBox.Focus(), DispatcherPriority.Background);
        }
    }
}
