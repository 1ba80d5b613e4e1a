/*
 * A user control that, once loaded, waits half a second and then moves keyboard focus into its
 * filter text box.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.Views
{
  public partial class AdditionalSubstancesView : UserControl
  {
    public AdditionalSubstancesView()
    {
      InitializeComponent();
    }

    protected override async void OnLoaded(Avalonia.Interactivity.RoutedEventArgs event_args)
    {
      base.OnLoaded(event_args);

      // OnLoaded returns to its caller at this await, so the focus change happens later and
      // asynchronously.
      await Task.Delay(500);
      // Background priority runs the focus call only after queued higher-priority dispatcher work.
      await Dispatcher.UIThread.InvokeAsync(() => FilterTextBox.Focus(), DispatcherPriority.Background);
    }
  }
}
