/*
 * Names fourteen application states; some of them come in plain, NoDevice or Error variants.
 */
namespace Obrinex.ApoIdent.StateMachine
{
    public enum AppState
    {
        /// <summary>
        /// Init is 0, so it is the default AppState; inserting a member renumbers all later ones.
        /// </summary>
        Init,
        ReadyForSubstanceSearch,
        ReadyForSubstanceSearchNoDevice,
        ReadyForSubstanceSearchError,
        ReadyForMeasurement,
        ReadyForMeasurementError,
        Measuring,
        InputNeededForMeasurement,
        ReadyForProtocolDataEntry,
        ReadyForProtocolDataEntryNoDevice,
        ReadyForProtocolCreation,
        ReadyForProtocolCreationNoDevice,
        ProtocolCreated,
        ProtocolCreatedNoDevice
    }
}
