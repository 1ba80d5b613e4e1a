using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class BoolToGridLengthConverter : IValueConverter
{
  /// <summary>
  /// A row that is shown takes the height of its content; a hidden one collapses to zero.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value is true ? GridLength.Auto : new GridLength(0);
  }

  /// <summary>
  /// Only one-way binding is supported.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
