/*
 * Two value sets with no behaviour: AnimationErrorState lists error kinds and AnimationState lists
 * states, each starting at None.
 */
namespace Obrinex.GtkExtensions.IconHelper
{
    /// <summary>
    /// Values come from member position, with None as 0, so an unset field reads as None. Inserting
    /// or reordering members renumbers every later one wherever values are stored or compared as
    /// integers.
    /// </summary>
    public enum AnimationErrorState
    {
        None,
		ConnectionServerFailed,
		DeviceRegistratopnFailed,
		ConnectionDeviceFailed,
		MeasuringFailed,
        TransflectanceFailed,
		BlackFailed,
		WhiteFailed,
        IdentificationFluidFailed,
        IdentificationSolidFailed,
        NeutralResult,
        QuantificationFailed,
		SaveFailed,
		PrintingFailed,
        LabelPrintingFailed,
        PdfShowingFailed,
        ConnectionLost
    }

    /// <summary>
    /// Same positional numbering: None is 0 and MeasuringManualIsolate, the last member, is the
    /// highest value.
    /// </summary>
    public enum AnimationState
    {
        None,
        Working,
        Failure,
        NoSubstances,
		ReadyForSubstanceInput,
		ReadyForProtocolInput,
		ReadyForProtocolCreation,
		Saved,
		SavingFailed,
        InternalRecalibration,
        ReadyForMeasuringCannabis,
        MeasuringCannabis,
        MeasuringQuantification,
        ReadyForMeasurementQuantification,
        ReadyForTransflectance,
        MeasuringTransflectance,
        ReadyForTransflectanceAu,
        MeasuringTransflectanceAu,
        ReadyForMeasurementFluid,
        MeasuringFluid,
        ReadyForMeasurementSolid,
        MeasuringSolid,
        ReadyForMeasurementSolidInsert,
        MeasuringSolidInsert,
        ReadyForWhiteReference,
        MeasuringWhiteReference,
        ReadyForWhiteInsertReference,
        MeasuringWhiteInsertReference,
        ReadyForBlackReference,
        MeasuringBlackReference,
        NotMeasurable,
        MeasuringEmptyReference,
        ReadyForEmptyReference,
        ReadyForManualIsolate,
        MeasuringManualIsolate
    }
}
