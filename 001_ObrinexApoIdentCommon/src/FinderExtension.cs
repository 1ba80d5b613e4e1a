/*
 * Stores a calibration date in the finder's EEPROM as its 64-bit tick count split over register 0
 * (upper 32 bits) and register 1 (lower 32 bits), and rebuilds it on read; failures give false or
 * DateTime.MinValue instead of throwing.
 */
using System;
using Obrinex.SGS.Benchtop;

namespace Obrinex.ApoIdentCommon
{
  public static class FinderExtension
  {
    public static bool WriteCalibrationDate(this Finder finder, DateTime date)
    {
      try
      {
        var long_date = date.Ticks;

        var upper_register = (int)(long_date >> 32);
        var lower_register = (int)long_date;

        // Register 0 is written first, so a failure on register 1 leaves the new upper half next
        // to the old lower half.
        finder.Device.WriteEEPROM(0, upper_register);
        finder.Device.WriteEEPROM(1, lower_register);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }


    public static DateTime ReadCalibrationDate(this Finder finder)
    {
      try
      {
        var upper_register = finder.Device.ReadEEPROM(0);
        var lower_register = finder.Device.ReadEEPROM(1);

        // The lower half is cast to uint to avoid sign extension: a stored -1 adds 4294967295, not
        // -1.
        return new DateTime(((long) upper_register << 32) + (uint) lower_register);
      }
      catch (Exception)
      {
        return DateTime.MinValue;
      }
    }
  }
}
