/*
 * Once the view is loaded, waits half a second and then moves keyboard focus into the protocol
 * text box.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Input;

namespace Obrinex.ApoIdent.Views
{
  ///////////////////////////////////////////////////////////////////////////////

  public partial class AdditionalTestView : UserControl
  {
    #region public members

    //-------------------------------------------------------------------------

    public AdditionalTestView()
    {
      // Builds the controls declared in the markup, which creates ProtocolTextBox before OnLoaded
      // uses it.
      InitializeComponent();
    }

    //-------------------------------------------------------------------------

    protected override async void OnLoaded(RoutedEventArgs event_args)
    {
      base.OnLoaded(event_args);

      await Task.Delay(500); // 0.5 seconds delay

      // Background priority runs the focus call only after higher-priority dispatcher work already
      // queued, such as layout and input.
      await Dispatcher.UIThread.InvokeAsync(() => ProtocolTextBox.Focus(), DispatcherPriority.Background);
    }

    #endregion
  }

  ///////////////////////////////////////////////////////////////////////////////
}
