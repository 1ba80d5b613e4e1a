/*
 * Shows a dialog listing the catalog's preselected substances and records the user's choice in
 * that catalog. Construction sorts the preselected substances, clears earlier user selections,
 * copies them into the list and selects the first. Accepting marks the chosen substance as
 * user-selected, ends the catalog's selection step and triggers an application update. Closing
 * instead hands the current choice to the callback with false and clears it. Both paths finish
 * through Confirm.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using Obrinex.Unix;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obrinex.ApoIdent.ViewModels;

public partial class DataExchangeSubstanceSelectionViewModel : DialogViewModel
{
    private readonly Action<bool, IIdentSubstance?>? confirm_action;

    [ObservableProperty]
    public string title = Catalog.GetString("Select Substance");

    [ObservableProperty]
    public partial int DataCount { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<IIdentSubstance> IdentSubstances { get; set; } = new ObservableCollection<IIdentSubstance>();

    [ObservableProperty]
    public partial IIdentSubstance? SelectedIdentSubstance { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public DataExchangeSubstanceSelectionViewModel(AppControl control, Action<bool, IIdentSubstance?>? close_action) : base(control)
    {
        confirm_action = close_action;
        // Sorting runs before the copy, so the list shows the order left by the fuzzy-name sort.
        control.SubstanceManager.SubstancesCatalog.SortPreselectedSubstanceByFuzzyName();
        control.SubstanceManager.SubstancesCatalog.ResetUserSelections();
        IdentSubstances.AddRange(control.SubstanceManager.SubstancesCatalog.PreselectedSubstances);

        // First throws if the catalog has no preselected substance.
        SelectedIdentSubstance = IdentSubstances.First();
    }

    [RelayCommand]
    private void CloseView()
    {
        try
        {
            confirm_action?.Invoke(false, SelectedIdentSubstance);
            SelectedIdentSubstance = null;
            Confirm();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("An error occurred while closing data exchange substance selection dialog.\n{0}"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }

    [RelayCommand]
    internal void AcceptSelection()
    {
        try
        {
            control.SubstanceManager.SubstancesCatalog.ResetUserSelections();
            // Resetting first leaves the chosen substance as the only one flagged. If nothing is
            // selected, this dereference throws and the catch shows the error instead of closing
            // the dialog.
            SelectedIdentSubstance!.FromUserSelected = true;
            control.SubstanceManager.SubstancesCatalog.EndSelectSubstance();
            control.TriggerUpdate();
            Confirm();
        }
        catch (Exception ex)
        {
            string message = string.Format(Catalog.GetString("An error occurred at substance selection while closing data exchange substance selection dialog.\n{0}"), ex.Message);
            ShowErrorMessage(message, ex);
        }
    }
}
