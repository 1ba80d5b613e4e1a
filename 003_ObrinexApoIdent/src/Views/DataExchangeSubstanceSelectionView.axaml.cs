/*
 * Code-behind for an Avalonia user control: when a double-tap lands inside a data grid row, it
 * asks the view model to accept the current selection.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using Obrinex.ApoIdent.ViewModels;

namespace Obrinex.ApoIdent.Views;

public partial class DataExchangeSubstanceSelectionView : UserControl
{
    public DataExchangeSubstanceSelectionView()
    {
        InitializeComponent();
    }

    #region Protected methods

    protected override void OnDataContextChanged(System.EventArgs event_args)
    {
        base.OnDataContextChanged(event_args);

        if (this.DataContext is not DataExchangeSubstanceSelectionViewModel)
        {
            return;
        }
    }

    #endregion


    #region Event responses

    private void DataGrid_OnDoubleTapped(object sender, TappedEventArgs event_args)
    {
        // Walking up the visual tree skips taps on headers or empty grid space, which have no
        // DataGridRow ancestor.
        if ((event_args.Source as Avalonia.Visual)?.FindAncestorOfType<DataGridRow>() is not null)
        {
            (DataContext as DataExchangeSubstanceSelectionViewModel)!.AcceptSelection();
        }
    }

    #endregion
}
