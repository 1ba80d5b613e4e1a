using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class NullableDoubleConverter : IValueConverter
{
  /// <summary>
  /// Shows a number in the converter's culture; no value shows as an empty field.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value is double number ? number.ToString(culture) : string.Empty;
  }

  /// <summary>
  /// Blank text goes back as no value, text that is not a number as well.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value is string text && double.TryParse(text, NumberStyles.Float, culture, out double number) ? number : null;
  }
}
