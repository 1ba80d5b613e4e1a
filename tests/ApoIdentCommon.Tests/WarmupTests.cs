/*
 * Tests the device warm-up on a simulated device whose spectrum file, start temperature and
 * heating error come from environment variables. NewWarmup sets the temperature, initializes the
 * device list, opens the first device and records each state that WarmupStateChanged reports. A
 * test can then check that sequence once Start returns; the assertions right after Start expect it
 * to have run to its end. Dispose closes the device list and clears the variables so the next test
 * starts from scratch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obrinex.ApoIdentCommon;
using Obrinex.SGS;
using Obrinex.SGS.Benchtop;

namespace ApoIdentCommon.Tests
{
  /// <summary>
  /// Runs against the simulated Finder of the Obrinex.SGS stand-in, which is set up through
  /// environment variables; the tests of this class therefore run one after another.
  /// </summary>
  public sealed class WarmupTests : IDisposable
  {
    private readonly TempDir dir = new TempDir();

    public WarmupTests()
    {
      var spectrum = dir.File("sample.csv");
      // A three-point absorbance spectrum; Init finds a device only while this file exists.
      File.WriteAllText(spectrum, "nm;A\n1000;0.41\n1100;0.45\n1200;0.52\n");
      Environment.SetEnvironmentVariable("APOIDENT_FINDER_SPECTRUM", spectrum);
    }

    public void Dispose()
    {
      // The device list is closed before the variables are cleared, since each test calls Init
      // again.
      DeviceList.Close();
      foreach (var name in new[] { "APOIDENT_FINDER_SPECTRUM", "APOIDENT_FINDER_TEMPERATURE", "HCL_SET_HEATING_ERROR" })
        Environment.SetEnvironmentVariable(name, null);
      dir.Dispose();
    }

    private static (DeviceWarmup, List<WarmupState>) NewWarmup(string start_temperature)
    {
      // Set before Init and Open, because the simulated device takes its setup from these
      // variables.
      Environment.SetEnvironmentVariable("APOIDENT_FINDER_TEMPERATURE", start_temperature);
      DeviceList.Init(false);
      var device = DeviceList.Get().GetFirstDevice();
      device.Open(true);
      var warmup = new DeviceWarmup(new Finder(device, ReferenceWheelVersion.None, ExternalWhiteReferenceType.Ptfe, "test"));
      var states = new List<WarmupState>();
      // Reads State from the sender at each change, so the list holds the states in the order they
      // were raised.
      warmup.WarmupStateChanged += (sender, e) => states.Add(((DeviceWarmup)sender).State);
      return (warmup, states);
    }

    [Fact]
    public void ColdDeviceWarmsUpUntilReady()
    {
      var (warmup, states) = NewWarmup("18");

      warmup.Start();

      Assert.True(warmup.WarmupSuccess);
      Assert.Equal(WarmupState.Begin, states[0]);
      Assert.Contains(WarmupState.WarmingUp, states);
      Assert.DoesNotContain(WarmupState.NoNeed, states);
      Assert.Equal(WarmupState.Finished, states[^1]);
      // An 18 °C start lies below this 20 °C minimum, so a warm-up runs; the 30 °C start in the
      // next test gives NoNeed instead.
      Assert.Equal(20.0, warmup.MinTemperature);
      Assert.True(warmup.CurrentTemperature >= 20.0);
      Assert.Equal(1.0, warmup.Fraction);
    }

    [Fact]
    public void WarmDeviceNeedsNoWarmup()
    {
      var (warmup, states) = NewWarmup("30");

      warmup.Start();

      Assert.True(warmup.WarmupSuccess);
      Assert.Contains(WarmupState.NoNeed, states);
      Assert.Equal(WarmupState.Finished, states[^1]);
    }

    [Fact]
    public void HeatingErrorFailsTheWarmup()
    {
      var (warmup, states) = NewWarmup("18");
      // Set after NewWarmup but before Start, so the error arises during the warm-up.
      Environment.SetEnvironmentVariable("HCL_SET_HEATING_ERROR", "1");

      warmup.Start();

      Assert.False(warmup.WarmupSuccess);
      Assert.IsType<WarmupException>(warmup.Exception);
      Assert.Equal(WarmupState.Failed, states[^1]);
      Assert.Equal(WarmupState.Failed, warmup.State);
    }

    [Fact]
    public void NoDeviceIsFoundWithoutASpectrumFile()
    {
      // Init runs again with a spectrum file that doesn't exist, so GetFirstDevice returns null.
      Environment.SetEnvironmentVariable("APOIDENT_FINDER_SPECTRUM", dir.File("missing.csv"));
      DeviceList.Init(false);
      Assert.Null(DeviceList.Get().GetFirstDevice());
    }

    [Fact]
    public void CalibrationDateIsKeptInTheDeviceEeprom()
    {
      NewWarmup("30");
      var finder = new Finder(DeviceList.Get().GetFirstDevice(), ReferenceWheelVersion.None, ExternalWhiteReferenceType.Ptfe, "test");
      // the low half of its ticks has the sign bit set
      var date = new DateTime(2025, 3, 14, 15, 0, 0);

      Assert.True(finder.WriteCalibrationDate(date));
      // Equality needs the full tick value back from the EEPROM, sign bit included.
      Assert.Equal(date, finder.ReadCalibrationDate());
    }
  }
}
