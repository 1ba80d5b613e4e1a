/*
 * Lets the user pick one exchange data set from the current profile in a dialog and reports the
 * outcome through a callback. The constructor copies the profile's exchange entries and preselects
 * the first. The close and accept commands pass a flag and the current selection to the callback,
 * then close the dialog through the base class. Any exception becomes an error message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.Unix;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obrinex.ApoIdent.ViewModels;

public partial class DataExchangeSelectionViewModel : DialogViewModel
{
    private readonly Action<bool, ExchangeDataSet?>? confirm_action;

    [ObservableProperty]
    public partial string Title { get; set; } = Catalog.GetString("Select Substance");

    [ObservableProperty]
    public partial int DataCount { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<ExchangeDataSet> ExchangeDataSets { get; set; } = [];

    [ObservableProperty]
    public partial ExchangeDataSet? SelectedExchangeDataSet { get; set; }

    public DataExchangeSelectionViewModel(AppControl control, Action<bool, ExchangeDataSet?>? close_action) : base(control)
    {
        confirm_action = close_action;
        foreach (var d in this.control.ProfileManager.CurrentProfile.ExchangeData)
        {
            ExchangeDataSets.Add(d.Value);
        }

        // First throws when the profile holds no exchange entries, so construction needs at least
        // one entry.
        SelectedExchangeDataSet = ExchangeDataSets.First();
    }

    [RelayCommand]
    private void CloseView()
    {
        try
        {
            confirm_action?.Invoke(false, SelectedExchangeDataSet);
            // The selection is cleared only after the callback runs, so the callback still
            // receives the set that was selected. Both close paths end with Confirm, which marks
            // the dialog as Confirmed.
            SelectedExchangeDataSet = null;
            Confirm();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("Cannot close data exchange dialog \n{0}"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }

    [RelayCommand]
    internal void AcceptSelection()
    {
        try
        {
            confirm_action?.Invoke(true, SelectedExchangeDataSet);
            Confirm();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("Cannot close data exchange dialog.\n{0}"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }
}
