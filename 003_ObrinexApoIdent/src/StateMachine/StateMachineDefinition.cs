/*
 * Builds the application's workflow as a Stateless machine over AppState and AppTrigger, covering
 * substance search, measurement, protocol data entry and protocol creation, with error and
 * no-device side states. Each call to Create returns a new machine. Each Configure block lists the
 * only triggers allowed in that state, and with Stateless defaults firing any other trigger
 * throws. Error states leave only through ResetFromError, and each NoDevice state returns to its
 * device-backed twin on DeviceConnected.
 */
using Stateless;

namespace Obrinex.ApoIdent.StateMachine;

public static class StateMachineDefinition
{
    public static StateMachine<AppState, AppTrigger> Create()
    {
        // The machine starts in ReadyForSubstanceSearch, the same state that Initialize leads to
        // from Init and from ProtocolCreated.
        var machine = new StateMachine<AppState, AppTrigger>(AppState.ReadyForSubstanceSearch);

        machine.Configure(AppState.Init)
            .Permit(AppTrigger.Initialize, AppState.ReadyForSubstanceSearch)
            .Permit(AppTrigger.NoDeviceFound, AppState.ReadyForSubstanceSearchNoDevice);

        machine.Configure(AppState.ReadyForSubstanceSearch)
            .Permit(AppTrigger.SubstanceSelected,       AppState.ReadyForMeasurement)
            .Permit(AppTrigger.ErrorOccurred,           AppState.ReadyForSubstanceSearchError);
        
        // Without a device, selecting a substance skips measurement and goes straight to protocol
        // data entry in its NoDevice form.
        machine.Configure(AppState.ReadyForSubstanceSearchNoDevice)
            .Permit(AppTrigger.SubstanceSelected,       AppState.ReadyForProtocolDataEntryNoDevice)
            .Permit(AppTrigger.DeviceConnected,         AppState.ReadyForSubstanceSearch);

        machine.Configure(AppState.ReadyForSubstanceSearchError)
            .Permit(AppTrigger.ResetFromError, AppState.ReadyForSubstanceSearch);

        machine.Configure(AppState.ReadyForMeasurement)
            .Permit(AppTrigger.StartMeasurement, AppState.Measuring)
            .Permit(AppTrigger.ErrorOccurred, AppState.ReadyForMeasurementError);

        // Resetting returns to ReadyForMeasurement, not to Measuring, so a failed measurement has
        // to be started again with StartMeasurement.
        machine.Configure(AppState.ReadyForMeasurementError)
            .Permit(AppTrigger.ResetFromError, AppState.ReadyForMeasurement);

        machine.Configure(AppState.Measuring)
            .Permit(AppTrigger.MeasurementNeedsInput,   AppState.InputNeededForMeasurement)
            .Permit(AppTrigger.MeasurementCompleted,    AppState.ReadyForProtocolDataEntry)
            .Permit(AppTrigger.ErrorOccurred,           AppState.ReadyForMeasurementError);

        // StartMeasurement resumes measuring once the input is given. Completion is also accepted
        // straight from here.
        machine.Configure(AppState.InputNeededForMeasurement)
            .Permit(AppTrigger.StartMeasurement,        AppState.Measuring)
            .Permit(AppTrigger.MeasurementCompleted,    AppState.ReadyForProtocolDataEntry)
            .Permit(AppTrigger.ErrorOccurred,           AppState.ReadyForMeasurementError);
            
        // StartConnectDevice and DeviceConnected toggle between this state and its NoDevice twin.
        // For example, ReadyForSubstanceSearchNoDevice, then SubstanceSelected, then
        // DeviceConnected ends here without any measurement.
        machine.Configure(AppState.ReadyForProtocolDataEntry)
            .Permit(AppTrigger.EnterProtocolData,       AppState.ReadyForProtocolCreation)
            .Permit(AppTrigger.StartConnectDevice,      AppState.ReadyForProtocolDataEntryNoDevice);

        machine.Configure(AppState.ReadyForProtocolDataEntryNoDevice)
            .Permit(AppTrigger.DeviceConnected,         AppState.ReadyForProtocolDataEntry);

        machine.Configure(AppState.ReadyForProtocolCreation)
            .Permit(AppTrigger.CreateProtocol,          AppState.ProtocolCreated)
            .Permit(AppTrigger.StartConnectDevice,       AppState.ReadyForProtocolCreationNoDevice);

        machine.Configure(AppState.ReadyForProtocolCreationNoDevice)
            .Permit(AppTrigger.DeviceConnected,         AppState.ReadyForProtocolCreation);

        // Initialize begins the next cycle at substance search.
        machine.Configure(AppState.ProtocolCreated)
            .Permit(AppTrigger.Initialize,              AppState.ReadyForSubstanceSearch)
            .Permit(AppTrigger.StartConnectDevice,      AppState.ProtocolCreatedNoDevice);
        
        machine.Configure(AppState.ProtocolCreatedNoDevice)
            .Permit(AppTrigger.DeviceConnected,         AppState.ProtocolCreated);
        
        return machine;
    }
}
