using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class SubtractConverter : IValueConverter
{
  public static readonly SubtractConverter Instance = new();

  /// <summary>
  /// Subtracts the converter parameter from the value, e.g. a window height less 120 for the
  /// part a dialog may take; the result is never negative.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    if (value is not double number)
      return value;

    double subtrahend = System.Convert.ToDouble(parameter ?? 0, CultureInfo.InvariantCulture);
    return Math.Max(0, number - subtrahend);
  }

  /// <summary>
  /// Only one-way binding is supported.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
