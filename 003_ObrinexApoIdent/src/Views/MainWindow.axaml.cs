/*
 * Sizes the main window to fit the primary screen, keeps the middle grid column's minimum width in
 * step with the window width, and steers keyboard focus to the operator box or the substance
 * search box. Pointer handlers on the title bar move the window or toggle maximized, and a
 * bottom-right grip resizes it. The backend is initialized once the window opens.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

using AvaloniaBitmap = Avalonia.Media.Imaging.Bitmap;

using Obrinex.ApoIdent.Helpers;
using Obrinex.ApoIdent.ViewModels;

using Obrinex.Common;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.Views;

public partial class MainWindow : Window
{
    const double MAX_RELATIVE_WINDOW_HEIGHT = 0.95; // between 0 and 1
    const double MAX_RELATIVE_WINDOW_WIDTH = 0.98;  // between 0 and 1
    const double MIN_FIT_WIDTH = 1260;
    const double MIN_FIT_HEIGHT = 700;

    /// <summary>
    /// Shared between the pointer handler and its delayed timer callback, so a second click can
    /// cancel a move drag that is still pending.
    /// </summary>
    static bool title_double_tapped;

    public MainWindow(MainWindowViewModel view_model)
    {
        InitializeComponent();

        DataContext = view_model;

        var sc = Screens.Primary;
        if (sc != null)
        {
            // WorkingArea is in physical pixels, so dividing by Scaling gives units comparable
            // with Height; for example, 1080 × 0.95 / 1.5 = 684.
            var wa_height = sc.WorkingArea.Height * MAX_RELATIVE_WINDOW_HEIGHT / sc.Scaling;
            if (Height > wa_height)
                Height = wa_height;

            var wa_width = sc.WorkingArea.Width * MAX_RELATIVE_WINDOW_WIDTH / sc.Scaling;
            if (Width > wa_width)
                Width = wa_width;

            // Maximize if the working area is too small
            var area_width = sc.WorkingArea.Width / sc.Scaling;
            var area_height = sc.WorkingArea.Height / sc.Scaling;
            // For example, 1366×768 at scaling 1 fits, but at scaling 1.25 the width is 1092.8,
            // which is below 1260, so the window is maximized.
            if (area_width < MIN_FIT_WIDTH || area_height < MIN_FIT_HEIGHT)
                WindowState = WindowState.Maximized;
        }

        // Set max width
        MainControlGrid.ColumnDefinitions[1].MaxWidth = 1400;
        UpdateContentColumnWidth();

        SizeChanged += (_, _) =>
        {
            UpdateContentColumnWidth();
        };

        MainViewDockPanel.PropertyChanged += Notification_PropertyChanged;
    }

    void UpdateContentColumnWidth()
    {
        // A NaN Width means InfoView has no explicit width, so 240 is assumed; a 1300-wide window
        // then gives a MinWidth of min(1400, 1060) = 1060.
        var info_width = double.IsNaN(InfoView.Width) ? 240 : InfoView.Width;
        MainControlGrid.ColumnDefinitions[1].MinWidth = Math.Min(1400, Width - info_width);
    }

    void Notification_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs event_args)
    {
        // Runs when the dock panel becomes enabled. The operator box gets focus if it is empty;
        // otherwise the substance box gets it if it is empty or has no selection; otherwise focus
        // is left alone.
        if (sender is InputElement  input_element && 
            event_args.Property == InputElement.IsEnabledProperty && 
            input_element.IsEnabled)
        {
            if (string.IsNullOrEmpty(PharmacyView.OperatorAutoCompleteBox.Text))
                PharmacyView.OperatorAutoCompleteBox.Focus();
            else if (string.IsNullOrEmpty(SubstanceView.SubstanceSearchAutoCompleteBox.Text) || SubstanceView.SubstanceSearchAutoCompleteBox.SelectedItem == null)
                SubstanceView.SubstanceSearchAutoCompleteBox.Focus();
        }
    }

    void TitleBar_PointerPressed(object? sender, PointerPressedEventArgs event_args)
    {
        if (event_args.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            if (event_args.ClickCount == 2)
            {
                title_double_tapped = true;
                ToggleFullScreen();
            }
            else
            {
                title_double_tapped = false;

                // The drag starts after 100 ms so that a second click arriving in that time sets
                // the flag and suppresses it.
                DispatcherTimer.RunOnce(() =>
                {
                    if (!title_double_tapped)
                        BeginMoveDrag(event_args);
                }, TimeSpan.FromMilliseconds(100));
            }
        }
    }

    void Window_Opened(object? sender, EventArgs event_args)
    {
        Backend.Init(Backend.BackendToolkitType.Avalonia, true);
    }

    void Resize_BottomRight(object? sender, PointerPressedEventArgs event_args)
    {
        // Resizing is ignored while maximized.
        if (WindowState == WindowState.Maximized)
            return;

        if (event_args.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            BeginResizeDrag(WindowEdge.SouthEast, event_args);
    }

    void ToggleFullScreen()
    {
        WindowState = WindowState == WindowState.Maximized ? 
            WindowState.Normal : WindowState.Maximized;
    }

    protected override async void OnLoaded(RoutedEventArgs event_args)
    {
        base.OnLoaded(event_args);

        // Unfortunately focus seems to be reset multiple times.
        // Therefore, retry setting it repeatedly until success
        // or timeout.

        int count = 0;
        // Up to 10 attempts 500 ms apart, stopping early once the operator box is focused or
        // already has text.
        while (count < 10)
        {            
            if (PharmacyView.OperatorAutoCompleteBox.IsFocused || !string.IsNullOrEmpty(PharmacyView.OperatorAutoCompleteBox.Text))
                break;

            await Task.Delay(500);

            // Focus is queued at Background priority so that it runs after pending higher-priority
            // UI work.
            await Dispatcher.UIThread.InvokeAsync(() =>
                PharmacyView.OperatorAutoCompleteBox.Focus(), 
                DispatcherPriority.Background);
            
            ++count;
        }
    }        
}
