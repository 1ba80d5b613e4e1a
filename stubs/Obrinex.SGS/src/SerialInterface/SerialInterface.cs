// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.SerialInterface): the values
// of the Finder's serial protocol that callers use.
using System;

namespace Obrinex.SGS.SerialInterface
{
  /// <summary>
  /// What the Finder's status display shows.
  /// </summary>
  public enum FinderStatusType
  {
    Unknown,
    Idle,
    ReferenceScan,
    ShutdownErrorState
  }

  [Flags]
  public enum HardwareFeatures
  {
    None = 0,
    /// <summary>The device regulates its own temperature and reports the set point.</summary>
    FineTemperatureMonitor = 1,
    /// <summary>The Finder shows its state by a status LED instead of a status display.</summary>
    FinderStatusLed = 2
  }

  public class RemoteSerialInterfaceClient
  {
    public string Server { get; init; }
    public int Port { get; init; }
  }
}
