/*
 * Shows enum values through their I18NEnumGetStringAttribute. The member's field is found by
 * reflection; if it carries the attribute, its translated value is returned, otherwise the member
 * name. Non-enum values pass through ToString.
 */
using System;
using System.Globalization;
using System.Reflection;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdent.Converter;

public class I18NConverter : IValueConverter
{
  public object? Convert(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    if (value is not Enum enum_value)
    {
      return value?.ToString(); // Fallback to default string representation
    }

    // An undefined numeric value or a flag combination has no matching field, so its plain
    // ToString text is returned.
    var field = enum_value.GetType().GetField(enum_value.ToString());
    if (field == null)
      return enum_value.ToString();

    // Search attribute at runtime
    if (field.GetCustomAttribute<I18NEnumGetStringAttribute>() is { } attribute)
      return attribute.TranslatedStringValue.ToString(); // Return replacement
    else
      return enum_value.ToString(); // Fallback
  }

  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    return null; // Two-Way not needed
  }
}
