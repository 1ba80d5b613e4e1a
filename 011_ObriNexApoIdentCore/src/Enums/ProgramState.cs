/*
 * Enumerates program states backed by long: idle and input-ready states, one state per measurement
 * kind, then failure states.
 */
namespace Obrinex.ApoIdentCore.Enums
{
    public enum ProgramState : long
    {
        /// <summary>
        /// None is explicitly 0 and each later member adds one, so Working is 1 and
        /// PdfShowingFailed is 35. Inserting a member shifts every value after it, which matters
        /// wherever values are stored or compared as numbers.
        /// </summary>
        None = 0,
        Working,
        ReadyForSubstanceInput,
        NoSubstances,
        ReadyForProtocolInput,
        ReadyForProtocolCreation,
        Saved,
        MeasuringInternalRecalibration,
        MeasuringTransflectance,
        MeasuringTransflectanceAu,
        MeasuringFluid,
        MeasuringSolid,
        MeasuringCannabis,
        MeasuringQuantification,
        MeasuringInsert,
        MeasuringWhiteReference,
        MeasuringWhiteInsertReference,
        MeasuringBlackReference,
        NotMeasurable,
        Failure,             // General error (not specified)
        ServerConnectionFailed,
        DeviceConnectionFailed,
        DeviceRegistrationFailed,
        ConnectionLost,
        SavingFailed,
        MeasuringFailed,
        TransflectanceFailed,
        BlackFailed,
        WhiteFailed,
        IdentificationFluidFailed,
        IdentificationSolidFailed,
        NeutralResult,
        QuantificationFailed,
        PrintingFailed,
        LabelPrintingFailed,
        PdfShowingFailed
        }
}
