// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): connection state of a device.
namespace Obrinex.SGS
{
  public enum State
  {
    NotConnected,
    Disconnected,
    Initializing,
    WaitForHostProgramUpdateFinished,
    Idle,
    Error
  }
}
