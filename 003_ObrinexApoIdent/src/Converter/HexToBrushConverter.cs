using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Obrinex.ApoIdent.Converter;

public class HexToBrushConverter : IValueConverter
{
  /// <summary>
  /// Turns a colour text such as "#FF0000" or "FF0000" into a brush; empty or unparsable text gives
  /// no brush.
  /// </summary>
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    if (value is string hex && Color.TryParse(hex.StartsWith("#") ? hex : "#" + hex, out var color))
      return new SolidColorBrush(color);

    return null;
  }

  /// <summary>
  /// Only one-way binding is supported.
  /// </summary>
  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
