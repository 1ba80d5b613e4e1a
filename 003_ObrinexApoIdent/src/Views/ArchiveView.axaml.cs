/*
 * Code-behind for the archive view: once loaded it moves keyboard focus to the search entry, and a
 * double tap on a grid row asks the view model to show information.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Obrinex.ApoIdent.ViewModels;


namespace Obrinex.ApoIdent.Views
{
    public partial class ArchiveView : UserControl
    {
        public ArchiveView()
        {
            InitializeComponent();
        }


        //-----------------------------------------------------------------
        protected override async void OnLoaded(RoutedEventArgs event_args)
        {
            base.OnLoaded(event_args);

            // Focus is requested half a second after loading, queued at background priority so
            // higher-priority UI work runs first.
            await Task.Delay(500);

            await Dispatcher.UIThread.InvokeAsync(() => SubstanceNameTestNumberOrCasNumberEntry.Focus(), DispatcherPriority.Background);
        }


        //-----------------------------------------------------------------
        private void DataGrid_OnDoubleTapped(object? sender, TappedEventArgs event_args)
        {
            // Only taps inside a DataGridRow count; taps on headers or empty grid space do
            // nothing.
            if ((event_args.Source is Visual visual) && visual.FindAncestorOfType<DataGridRow>() is not null)
            {
                (DataContext as ArchiveViewModel).ShowInformation();
            }
        }
    }
}
