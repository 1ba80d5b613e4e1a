// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): the device interface, with
// the members ApoIdent calls.
using System;
using Obrinex.SGS.SerialInterface;
using Obrinex.Spectroscopy;

namespace Obrinex.SGS
{
  public interface IDevice
  {
    DeviceInfo Info { get; }
    bool IsConnected { get; }
    bool IsIdle { get; }
    DeviceConfig CurrentConfig { get; }
    Version ScanEngineVersion { get; }
    Version ProtocolVersion { get; }
    HardwareFeatures HardwareFeatures { get; }
    /// <summary>
    /// Spectrometer temperature in °C from the last reading.
    /// </summary>
    double LastTemperature { get; }
    /// <summary>
    /// While set, failures inside the driver are not reported through exceptions.
    /// </summary>
    bool DisableInternalExceptionHandling { get; set; }

    event DeviceStateChangedHandler StateChanged;

    void Open(bool initialize);
    State GetState();
    /// <summary>
    /// Returns false when the device is still busy after timeout_ms.
    /// </summary>
    bool WaitForIdle(int timeout_ms);
    /// <summary>
    /// Sends CurrentConfig to the device.
    /// </summary>
    void WriteConfig();

    ProbeType GetFinderProbeType();
    byte ReadDimmerParameter();
    string ReadOemSerialNumber();

    /// <summary>
    /// Reads the device status; returns the spectrometer temperature in °C.
    /// </summary>
    double ReadStatus();
    double ReadFinderTemperature();
    void ReadTemperatureControlInfo(out byte regulation_mode, out double regulation_setting, out double setpoint_celsius);

    void SetFinderStatus(FinderStatusType status);
    void SwitchFinderStatusLED(bool on);
    void SetFinderPosition(int position, IdleTaskHandler task = null, bool wait = true);
    void SetFinderLightSource(bool on, IdleTaskHandler task = null);
    /// <summary>
    /// One acquisition with the light source on or off.
    /// </summary>
    void Single(bool light_on, IdleTaskHandler task);

    int ReadEEPROM(int address);
    void WriteEEPROM(int address, int value);
  }
}
