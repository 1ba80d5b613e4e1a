/*
 * When its view model is attached, the view preselects the first data entry, and double-tapping a
 * grid row confirms the selection through that view model.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Obrinex.ApoIdent.ViewModels;

namespace Obrinex.ApoIdent.Views;

public partial class ModelClassSelectionView : UserControl
{
    public ModelClassSelectionView()
    {
        this.InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs event_args)
    {
        base.OnDataContextChanged(event_args);

        // This runs on every DataContext change; any other context type gets no preselection.
        if (this.DataContext is ModelClassSelectionViewModel model_class_selection_view_model)
        {
            model_class_selection_view_model.SelectedData = model_class_selection_view_model.Data[0];
            model_class_selection_view_model.SelectedIndex = 1;
        }
    }

    private void DataGrid_OnDoubleTapped(object? sender, TappedEventArgs event_args)
    {
        // Taps on headers or empty grid space have no DataGridRow ancestor, so they are ignored.
        if (event_args.Source is Visual source && source.FindAncestorOfType<DataGridRow>() is not null)
        {
            (this.DataContext as ModelClassSelectionViewModel)!.ConfirmSelection();
        }
    }
}
