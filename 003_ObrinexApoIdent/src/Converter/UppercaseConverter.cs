using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class UppercaseConverter : IValueConverter
{
  /// <summary>
  /// Upper-cases the text in the converter's culture (section titles); null stays null.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value?.ToString()?.ToUpper(culture);
  }

  /// <summary>
  /// Only one-way binding is supported.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
