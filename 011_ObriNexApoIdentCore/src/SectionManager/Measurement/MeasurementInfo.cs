/*
 * Holds the state of one measurement step: the program state it stands for and whether it is
 * running. It also declares a callback type for progress reports, and a factory that builds a
 * MeasurementManager from a device list and the application file system.
 */
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.Enums;

namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
    public class MeasurementInfo
    {
        public delegate void MeasurementProgressedHandler(MeasurementInfo measurement_info,
                                                          bool need_before_check);

        public ProgramState MeasurementAction { get; set; }
        public bool IsExecuting { get; set; }
    }

    public sealed class MeasurementManagerFactory : IMeasurementManagerFactory
    {
        public IMeasurementManager Create(Obrinex.SGS.DeviceList deviceList,
            ApoIdentFileSystem fileSystem)
        {
            return new MeasurementManager(deviceList, fileSystem);
        }
    }
}
