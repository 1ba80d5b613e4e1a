/*
 * Maps a busy flag to a mouse cursor for bindings. Only a boxed true gives the wait cursor. False,
 * null or any non-bool value gives the default cursor, and converting back is not supported.
 */
using System;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;

namespace Obrinex.ApoIdent.Converter;

public class BusyToCursorConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    if (value is bool is_busy && is_busy) // als IsBusy = true
      return new Cursor(StandardCursorType.Wait); // Cursor Wait

    return Cursor.Default; // Standard-Cursor
  }


  public object? ConvertBack(object? value, Type target_type, object? parameter, CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
