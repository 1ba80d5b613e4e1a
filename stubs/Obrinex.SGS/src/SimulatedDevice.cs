// Stand-in for the Finder spectrometer (a device): one simulated Finder on USB. What it
// "measures" is the spectrum in the CSV file that APOIDENT_FINDER_SPECTRUM names, read anew for
// each acquisition. Its spectrometer starts at APOIDENT_FINDER_TEMPERATURE °C (30 where unset) and
// every acquisition with the light source on warms it by 1 °C, up to 35 °C.
using System;
using System.Globalization;
using Obrinex.SGS.SerialInterface;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace Obrinex.SGS
{
  internal class SimulatedDevice : IDevice
  {
    public const string SPECTRUM_FILE_VARIABLE = "APOIDENT_FINDER_SPECTRUM";
    public const string TEMPERATURE_VARIABLE = "APOIDENT_FINDER_TEMPERATURE";
    private const double DEFAULT_TEMPERATURE = 30.0;
    private const double MAX_TEMPERATURE = 35.0;
    private const double WARMING_PER_ACQUISITION = 1.0;
    private const int EEPROM_SIZE = 16;

    private readonly int[] eeprom = new int[EEPROM_SIZE];
    private State state = State.NotConnected;
    private double temperature;
    private bool light_source_on;

    public SimulatedDevice(string spectrum_file_path)
    {
      SpectrumFilePath = spectrum_file_path;
      var start = Environment.GetEnvironmentVariable(TEMPERATURE_VARIABLE);
      temperature = string.IsNullOrEmpty(start) ? DEFAULT_TEMPERATURE : double.Parse(start, CultureInfo.InvariantCulture);
      Info = new DeviceInfo { SerialNumber = "SIM00001", ProductId = 41 };
      CurrentConfig = new DeviceConfig { Name = "Finder (simulated)", Average = 32 };
    }

    public string SpectrumFilePath { get; }
    public DeviceInfo Info { get; }
    public bool IsConnected => state != State.NotConnected && state != State.Disconnected;
    public bool IsIdle => state == State.Idle;
    public DeviceConfig CurrentConfig { get; }
    public Version ScanEngineVersion { get; } = new Version(1, 0);
    public Version ProtocolVersion { get; } = new Version(0, 13);
    public HardwareFeatures HardwareFeatures => HardwareFeatures.None;
    public double LastTemperature { get; private set; } = double.NaN;
    public bool DisableInternalExceptionHandling { get; set; }

    public event DeviceStateChangedHandler StateChanged;

    public void Open(bool initialize)
    {
      SetState(State.Initializing);
      SetState(State.Idle);
    }

    public void Close()
    {
      SetState(State.Disconnected);
    }

    public State GetState()
    {
      return state;
    }

    public bool WaitForIdle(int timeout_ms)
    {
      return IsIdle;
    }

    public void WriteConfig()
    {
      CheckConnected();
    }

    public ProbeType GetFinderProbeType()
    {
      CheckConnected();
      return ProbeType.Bf;
    }

    public byte ReadDimmerParameter()
    {
      CheckConnected();
      return 100;
    }

    public string ReadOemSerialNumber()
    {
      throw new NotSupportedException("The simulated Finder has no OEM serial number.");
    }

    public double ReadStatus()
    {
      CheckConnected();
      LastTemperature = temperature;
      return temperature;
    }

    public double ReadFinderTemperature()
    {
      return ReadStatus();
    }

    public void ReadTemperatureControlInfo(out byte regulation_mode, out double regulation_setting, out double setpoint_celsius)
    {
      throw new NotSupportedException("The simulated Finder has no temperature regulation.");
    }

    public void SetFinderStatus(FinderStatusType status)
    {
      CheckConnected();
    }

    public void SwitchFinderStatusLED(bool on)
    {
      throw new NotSupportedException("The simulated Finder has no status LED.");
    }

    public void SetFinderPosition(int position, IdleTaskHandler task = null, bool wait = true)
    {
      CheckConnected();
      if (position < 1 || position > 4)
        throw new SgsException(string.Format("Invalid Finder position {0}.", position));
      task?.Invoke();
    }

    public void SetFinderLightSource(bool on, IdleTaskHandler task = null)
    {
      CheckConnected();
      task?.Invoke();
      light_source_on = on;
    }

    public void Single(bool light_on, IdleTaskHandler task)
    {
      SetFinderLightSource(light_on, task);
      if (light_source_on)
        temperature = Math.Min(MAX_TEMPERATURE, temperature + WARMING_PER_ACQUISITION);
    }

    /// <summary>
    /// An acquisition of the sample: the spectrum in the spectrum file, taken now.
    /// </summary>
    public Spectrum Measure(IdleTaskHandler task)
    {
      Single(true, task);
      var spectrum = CSV.Read(SpectrumFilePath);
      spectrum.Timestamp = DateTime.Now;
      return spectrum;
    }

    public int ReadEEPROM(int address)
    {
      CheckConnected();
      CheckAddress(address);
      return eeprom[address];
    }

    public void WriteEEPROM(int address, int value)
    {
      CheckConnected();
      CheckAddress(address);
      eeprom[address] = value;
    }

    private static void CheckAddress(int address)
    {
      if (address < 0 || address >= EEPROM_SIZE)
        throw new SgsException(string.Format("Invalid EEPROM address {0}.", address));
    }

    private void CheckConnected()
    {
      if (!IsConnected)
        throw new SgsException("The device is not connected.");
    }

    private void SetState(State new_state)
    {
      state = new_state;
      StateChanged?.Invoke(this);
    }
  }
}
