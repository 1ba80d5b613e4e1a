// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): the list of attached
// devices. It finds one simulated Finder when APOIDENT_FINDER_SPECTRUM names an existing CSV
// spectrum file, and no device otherwise, as when none is plugged in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrinex.SGS
{
  public class DeviceList
  {
    private static readonly object sync = new object();
    private static DeviceList instance;

    private readonly List<SimulatedDevice> devices = new List<SimulatedDevice>();

    public event DeviceAddedHandler DeviceAdded;
    public event DeviceRemovedHandler DeviceRemoved;

    /// <summary>
    /// Searches for devices. The simulated Finder is on USB, so also searching the network
    /// (include_remote) finds nothing more.
    /// </summary>
    public static void Init(bool include_remote)
    {
      lock (sync)
      {
        instance?.CloseDevices();
        instance = new DeviceList();
        instance.Search();
      }
    }

    /// <summary>
    /// The device list; searches first when Init has not run.
    /// </summary>
    public static DeviceList Get()
    {
      lock (sync)
      {
        if (instance == null)
        {
          Init(false);
        }
        return instance;
      }
    }

    public static void Close()
    {
      lock (sync)
      {
        instance?.CloseDevices();
        instance = null;
      }
    }

    public IDevice GetFirstDevice()
    {
      return devices.FirstOrDefault();
    }

    private void Search()
    {
      var spectrum_file = Environment.GetEnvironmentVariable(SimulatedDevice.SPECTRUM_FILE_VARIABLE);
      if (string.IsNullOrEmpty(spectrum_file) || !File.Exists(spectrum_file))
      {
        return;
      }

      var device = new SimulatedDevice(spectrum_file);
      devices.Add(device);
      DeviceAdded?.Invoke(this, device.Info.SerialNumber);
    }

    private void CloseDevices()
    {
      foreach (var device in devices)
      {
        device.Close();
        DeviceRemoved?.Invoke(this, device.Info.SerialNumber, device.CurrentConfig.Name);
      }
      devices.Clear();
    }
  }
}
