/*
 * Turns loosely typed date text into a DateTime. It keeps only the digits and reads them according
 * to how many there are, trying a second day/month split when the first gives no real date.
 * IsValidDate does the range check, and any failure yields null rather than an exception.
 * ConvertBack writes dates as dd.MM.yyyy.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.Linq;

namespace Obrinex.ApoIdent.Converter;

public class FlexibleDateStringConverter : IValueConverter
{
  public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    if (value is not string str || string.IsNullOrWhiteSpace(str))
      return null;

    // remove all but digits
    var digits = new string(str.Where(char.IsDigit).ToArray());

    if (digits.Length < 4) // minimum ddMM
      return null;

    try
    {
      int day, month, year;

      switch (digits.Length)
      {
        // Four digits are first read as ddMM in the current year, so 0503 gives 5 March. 1399
        // fails because month 99 is invalid, so it is reread as d=1, M=3, yy=99, giving 1 March
        // 1999.
        case 4: // ddMM or dMyy
          day = int.Parse(digits.Substring(0, 2));
          month = int.Parse(digits.Substring(2, 2));
          if (IsValidDate(day, month, DateTime.Now.Year, out var d4))
            return d4;

          day = int.Parse(digits.Substring(0, 1));
          month = int.Parse(digits.Substring(1, 1));
          int y_short4 = int.Parse(digits.Substring(2, 2));
          // Two-digit years 50 to 99 map to the 1900s, and 00 to 49 map to the 2000s.
          year = y_short4 >= 50 ? 1900 + y_short4 : 2000 + y_short4;
          return IsValidDate(day, month, year, out var d5) ? d5 : null;

        // The dMMyy reading is tried before ddMyy, so 31225 gives 3 December 2025.
        case 5: // dMMyy or ddMyy
          day = int.Parse(digits.Substring(0, 1));
          month = int.Parse(digits.Substring(1, 2));
          int y_short5 = int.Parse(digits.Substring(3, 2));
          year = y_short5 >= 50 ? 1900 + y_short5 : 2000 + y_short5;
          if (IsValidDate(day, month, year, out var d6))
            return d6;

          day = int.Parse(digits.Substring(0, 2));
          month = int.Parse(digits.Substring(2, 1));
          y_short5 = int.Parse(digits.Substring(3, 2));
          year = y_short5 >= 50 ? 1900 + y_short5 : 2000 + y_short5;
          return IsValidDate(day, month, year, out var d7) ? d7 : null;

        case 6: // ddMMyy
          day = int.Parse(digits.Substring(0, 2));
          month = int.Parse(digits.Substring(2, 2));
          int y_short6 = int.Parse(digits.Substring(4, 2));
          year = y_short6 >= 50 ? 1900 + y_short6 : 2000 + y_short6;
          return IsValidDate(day, month, year, out var d8) ? d8 : null;

        // Seven or more digits land here and only the first eight are read. With exactly seven
        // digits the four-digit year read throws, and the catch returns null.
        default: // ddMMyyyy
          day = int.Parse(digits.Substring(0, 2));
          month = int.Parse(digits.Substring(2, 2));
          year = int.Parse(digits.Substring(4, 4));
          return IsValidDate(day, month, year, out var d9) ? d9 : null;
      }
    }
    catch
    {
      return null;
    }
  }

  /// <summary>
  /// Relies on the DateTime constructor throwing for impossible dates such as 31 February or month
  /// 0.
  /// </summary>
  static bool IsValidDate(int day, int month, int year, out DateTime dateTime)
  {
    try
    {
      dateTime = new DateTime(year, month, day);
      return true;
    }
    catch
    {
      dateTime = default;
      return false;
    }
  }

  public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    if (value is DateTime dt)
      return dt.ToString("dd.MM.yyyy", culture);

    return value?.ToString();
  }
}
