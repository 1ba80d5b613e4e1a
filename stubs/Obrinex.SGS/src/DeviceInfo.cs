// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): what a device says about
// itself, and its configuration.
using Obrinex.SGS.SerialInterface;

namespace Obrinex.SGS
{
  public class DeviceInfo
  {
    public string SerialNumber { get; init; }
    public uint ProductId { get; init; }
    public bool IsRemote => RemoteSerialInterfaceClient != null;
    /// <summary>
    /// The network connection of a device reached over (W)LAN; null for a USB device.
    /// </summary>
    public RemoteSerialInterfaceClient RemoteSerialInterfaceClient { get; init; }
  }

  public class DeviceConfig
  {
    public string Name { get; set; }
    /// <summary>
    /// Number of scans averaged into one acquisition.
    /// </summary>
    public ushort Average { get; set; }
  }
}
