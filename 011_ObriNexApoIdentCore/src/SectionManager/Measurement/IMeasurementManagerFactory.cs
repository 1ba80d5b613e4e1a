/*
 * Builds an IMeasurementManager from a DeviceList and an ApoIdentFileSystem, keeping the concrete
 * type hidden from callers.
 */
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.SGS;
namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
    public interface IMeasurementManagerFactory
    {
        IMeasurementManager Create(DeviceList deviceList, ApoIdentFileSystem fileSystem);
    }
}
