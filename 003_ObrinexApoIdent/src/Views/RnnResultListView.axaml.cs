using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Obrinex.Common;

namespace Obrinex.ApoIdent.Views;



public partial class RnnResultListView : UserControl
{
    public RnnResultListView()
    {
        InitializeComponent();
        // Columns depend on the view model, so they are rebuilt whenever DataContext changes.
        DataContextChanged += OnDataContextChanged;
    }


    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is ViewModels.RnnResultListViewModel vm)
        {
            BuildColumns(data_grid, vm.Columns);
            data_grid.ItemsSource = vm.Rows;
        }
    }


    public static void BuildColumns(DataGrid data_grid, ObservableCollection<string> column_names)
    {
        // Clearing first keeps a new DataContext from appending duplicate columns.
        data_grid.Columns.Clear();

        foreach (var name in column_names)
        {
            // Each column reads its cell from the row's entry keyed by the column name (an indexer
            // path "[name]" cannot hold the spaces of "Sample ID"); a name missing from a row
            // leaves that cell empty.
            data_grid.Columns.Add(new DataGridTextColumn()
            {
                Header = name,
                Binding = new Binding { Converter = new FuncValueConverter<Dictionary<string, string>, string>(row => row?.GetValueOrDefault(name)) },
            });
        }
    }
}
