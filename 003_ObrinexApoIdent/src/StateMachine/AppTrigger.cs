/*
 * Lists fifteen triggers, kept beside AppState in the state-machine namespace.
 */
namespace Obrinex.ApoIdent.StateMachine
{
    public enum AppTrigger
    {
        /// <summary>
        /// Initialize is 0, so an unset AppTrigger reads as Initialize.
        /// </summary>
        Initialize,
        SubstanceSelected,
        MeasurementPrepared,
        StartMeasurement,
        MeasurementNeedsInput,
        MeasurementCompleted,
        EnterProtocolData,
        CreateProtocol,
        ProtocolDone,
        ErrorOccurred,
        ResetFromError,
        StartConnectDevice,
        DeviceConnected,
        NoDeviceFound,
        ResetSearch
    }
}
