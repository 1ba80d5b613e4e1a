/*
 * Lets optional strings bind to text fields. Null is shown as an empty string, and empty or
 * whitespace input is written back as null; any other string is returned unchanged.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class NullableStringConverter : IValueConverter
{
  public static readonly NullableStringConverter Instance = new();

  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value ?? string.Empty;
  }

  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    var str_value = value as string;
    return string.IsNullOrWhiteSpace(str_value) ? null : str_value;
  }
}
