/*
 * Attached properties that build a Grid's columns and rows from a count. Setting StarColumns
 * replaces all column definitions with that many equal star widths, and StarRows replaces all rows
 * with that many Auto-height rows. The static constructor registers the handlers, which run on
 * every change of either value.
 */
using Avalonia;
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Helpers;

public static class GridLayoutHelpers
{
  public static readonly AttachedProperty<int> StarColumnsProperty =
          AvaloniaProperty.RegisterAttached<Grid, int>("StarColumns", typeof(GridLayoutHelpers));

  public static readonly AttachedProperty<int> StarRowsProperty =
          AvaloniaProperty.RegisterAttached<Grid, int>("StarRows", typeof(GridLayoutHelpers));

  static GridLayoutHelpers()
  {
    // Attached-Property-Handler
    StarColumnsProperty.Changed.AddClassHandler<Grid>((grid, e) =>
    {
      // A count of 0 or less simply clears the definitions, including any declared in markup.
      // StarColumns 3, for example, gives three columns of one third the width each.
      var count = (int)(e.NewValue ?? 0);
      grid.ColumnDefinitions.Clear();
      for (int i = 0; i < count; i++)
      {
        grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star)); // normal definition of relative sized column
      }
    });
    
    StarRowsProperty.Changed.AddClassHandler<Grid>((grid, e) =>
    {
      var count = (int)(e.NewValue ?? 0);
      grid.RowDefinitions.Clear();
      for (int i = 0; i < count; i++)
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); // automatic row sizes
    });
  }

  public static int GetStarColumns(Grid grid) => grid.GetValue(StarColumnsProperty);
  public static void SetStarColumns(Grid grid, int value) => grid.SetValue(StarColumnsProperty, value);

  public static int GetStarRows(Grid grid) => grid.GetValue(StarRowsProperty);
  public static void SetStarRows(Grid grid, int value) => grid.SetValue(StarRowsProperty, value);
}
