using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Obrinex.ApoIdent.Converter;

public class DatePatternConverter : IValueConverter
{
  /// <summary>
  /// Shows a date in the culture's short date pattern (the pattern the date fields show as
  /// watermark); no date shows as an empty field.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value is DateTime date ? date.ToString(culture.DateTimeFormat.ShortDatePattern, culture) : string.Empty;
  }

  /// <summary>
  /// Text in the short date pattern goes back as a date; blank or other text as no date.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return value is string text && DateTime.TryParseExact(text.Trim(), culture.DateTimeFormat.ShortDatePattern, culture, DateTimeStyles.None, out var date)
      ? date
      : null;
  }
}
