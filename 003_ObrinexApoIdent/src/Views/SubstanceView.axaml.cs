/*
 * Code-behind for a substance search box: it replaces the box's text filter with one driven by the
 * MainSessionViewModel in DataContext, and forwards Enter, drop-down closing and focus loss to
 * that view model's commands.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Obrinex.ApoIdent.ViewModels;
using System;
using System.Linq;

namespace Obrinex.ApoIdent.Views;

public partial class SubstanceView : UserControl
{
    public SubstanceView()
    {
        InitializeComponent();

        SubstanceSearchAutoCompleteBox.TextFilter = FilterSubstances;
    }

    private bool FilterSubstances(string? search, string? itemText)
    {
        // The default entry is checked first, so its visibility depends only on ShowDummy, even
        // when the search is empty.
        if (DataContext is MainSessionViewModel vm && itemText == vm.DEFAULT_ENTRY) return vm.ShowDummy;

        if (string.IsNullOrWhiteSpace(search)) return true;

        if (string.IsNullOrWhiteSpace(itemText)) return false;

        if (DataContext is MainSessionViewModel { ExtendedSearch: true })
        {
            return itemText.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        // A search of "ibu" (three characters) matches only items starting with it, while "ibup"
        // (four) matches anywhere in the item text.
        return search.Length > 3 ? itemText.Contains(search, StringComparison.OrdinalIgnoreCase) : itemText.StartsWith(search, StringComparison.OrdinalIgnoreCase);
    }

    private void SubstanceSearchAutoCompleteBox_OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (DataContext is MainSessionViewModel mainSessionViewModel)
                if (mainSessionViewModel.HandleEnterCommand.CanExecute(null))
                    mainSessionViewModel.HandleEnterCommand.Execute(null);

            // Enter is marked handled even when there is no view model or the command cannot run.
            e.Handled = true;
        }
    }

    private void SubstanceSearchAutoCompleteBox_OnDropDownClosed(object? sender, EventArgs e)
    {
        if (DataContext is MainSessionViewModel mainSessionViewModel)
            mainSessionViewModel.HandleLostFocusCommand?.Execute(null);
    }

    /// <summary>
    /// Losing focus runs the same command as closing the drop-down.
    /// </summary>
    private void Lost_Focus(object? sender, RoutedEventArgs e)
    {
        if (DataContext is MainSessionViewModel mainSessionViewModel)
            mainSessionViewModel.HandleLostFocusCommand?.Execute(null);
    }
}
