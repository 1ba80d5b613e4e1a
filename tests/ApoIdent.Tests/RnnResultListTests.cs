/*
 * Builds result-list columns whose names contain spaces, binds one row of string dictionaries and
 * renders it headless. It expects the row's cells to show the two given values, and null for the
 * column the row has no entry for.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Obrinex.ApoIdent.Views;

namespace ApoIdent.Tests
{
  public class RnnResultListTests
  {
    [AvaloniaFact]
    public void ColumnsWhoseNamesHoldSpacesShowTheirCells()
    {
      var grid = new DataGrid();
      RnnResultListView.BuildColumns(grid, new ObservableCollection<string> { "Sample ID", "Maize starch", "Rating" });
      grid.ItemsSource = new List<Dictionary<string, string>> { new() { ["Sample ID"] = "EXC_001", ["Maize starch"] = "Talc: positive" } };
      var window = new Window { Width = 600, Height = 200, Content = grid };
      window.Show();
      window.CaptureRenderedFrame();

      var cells = grid.GetVisualDescendants().OfType<DataGridCell>().Select(c => (c.Content as TextBlock)?.Text).Take(3);
      Assert.Equal(new[] { "EXC_001", "Talc: positive", null }, cells);
    }
  }
}
