// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): callback and event types.
namespace Obrinex.SGS
{
  /// <summary>
  /// Called again and again while a device call waits, so a caller can keep its GUI alive.
  /// </summary>
  public delegate void IdleTaskHandler();

  public delegate void DeviceStateChangedHandler(IDevice device);

  public delegate void DeviceAddedHandler(DeviceList list, string serial);

  public delegate void DeviceRemovedHandler(DeviceList list, string serial, string device_name);
}
