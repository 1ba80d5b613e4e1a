/*
 * Declares one object that exposes a measuring device together with its current Finder: readiness
 * and identity details, warmup, referencing and recalibration state, error details and a polled
 * finder button. It also declares events for removal, state changes, averaging and each
 * calibration step. Callers drive it through InitDevice, InitFinder, PerformDeviceWarmup, Reset
 * and SwitchFinder. The contract itself sets no order among these calls, so each implementation
 * decides what it requires first.
 */
using System;

using Obrinex.AnalysisModule;

using Obrinex.SGS;
using Obrinex.SGS.Benchtop;
using Obrinex.SGS.Benchtop.FinderButtonPolling;
using Obrinex.SGS.SerialInterface;
using Obrinex.ApoIdentCommon;

using Obrinex.ApoIdentCommon.ApoConfig;

namespace Obrinex.ApoIdentCore.ComplexFinder
{
    public interface ICombinedFinder
    {
        bool IsDeviceReady{ get; }
        string ProductName { get; }
        string ConnectionType { get; }
        string RemoteDeviceServerAddress { get; }

        /// <summary>
        /// Readable and writable as text, unlike the bool IsDeviceReady; DeviceReadyStateChanged is
        /// declared for subscribers alongside it.
        /// </summary>
        string DeviceReadyState { get; set; }
        bool DeviceExists { get; }
        bool FinderExists { get; }
        Finder Current { get; }

        bool IsES20 { get; }
        bool IsApoIdent_2_1 { get; }
        uint ProductId { get; }
        /// <summary>
        /// Write-only: callers can set it, but the contract offers no way to read it back.
        /// </summary>
        string Creator { set; }
        AnalysisType AnalysisType { get; set; }
        DeviceList DeviceList { get; }
        IDevice Device { get; }
        DeviceWarmup Warmup { get; }
        bool IsInsertActive { get; set; }
        bool QuitRequested { get; set; }
        string Serial { get; }
        string DeviceName { get; }
        string ScanEngineVersion { get; }
        byte DimmerValue { get; }
        bool IsFinderSD { get; }

        string OemSerialNumber { get; }

        string ErrorTitle { get; }
        string ErrorMessage { get; }
        Exception Exception { get; }

        FinderButton<FinderButtonState> FinderButton { get; }

        bool IsAnyFinderExternalReferenced { get; }

        bool IsStandardFinderRecalibrationPending { get; }
        DateTime RecalibrationTimeStamp { get; }
        /// <summary>
        /// Held as uint milliseconds, so the largest timeout it can express is 4,294,967,295 ms,
        /// about 49.7 days.
        /// </summary>
        uint RecalibrationTimmeoutMilliSeconds { get; }

        event EventHandler DeviceRemoved;
        event EventHandler DeviceReadyStateChanged;
        event EventHandler AverageSet;
        event EventHandler DeviceTypeDetected;
        /// <summary>
        /// These five calibration events use delegate types nested in Finder, so handlers must
        /// match those signatures rather than EventHandler.
        /// </summary>
        event Finder.WaitForExternalEmptyReferenceHandler WaitForExternalEmptyReference;
        event Finder.WaitForExternalWhiteReferenceHandler WaitForExternalWhiteReference;
        event Finder.ExternalCalibrationFinishedHandler ExternalCalibrationFinished;
        event Finder.InternalCalibrationStarteddHandler InternalCalibrationStarted;
        event Finder.InternalCalibrationFinishedHandler InternalCalibrationFinished;
        event EventHandler WarmupStateChanged;
        event EventHandler WarmupQuitRequested;
        bool PerformDeviceWarmup();
        ushort GetAverage();
        void Idle();
        /// <summary>
        /// The task parameter defaults to null, so callers may omit an idle handler.
        /// </summary>
        bool InitDevice( IdleTaskHandler task = null );
        bool InitFinder();
        void Reset();
        bool ResetAllReferences();
        void SwitchFinder();
        void UpdateReferencingDir(ProfileSettings profile);
        void ResetRecalibrationTimestamp();
    }
}
