/*
 * Names the dialogs the GUI can open; None is 0 and the rest take 1 through 20 in declaration
 * order.
 */
namespace Obrinex.ApoIdentCore.GuiControl
{
    public enum ApoDialogType
    {
        None = 0,
        Preferences,
        RemindForUpdate,
        DataExchangeSelectSubstance,
        DataExchangeSelection,
        SelectModelClass,
        SubstanceClassificationInfo,
        SubstanceExtension,
        AboutDialog,
        AdditionalTest,
        ResultPlot,
        PcaResultList,
        RnnResultList,
        Query,
        ImportantCustomerAdvice,
        SelectCertificate,
        ErrorWithServiceMessage,
        AdditionalDocumentation,
        AdditionalDocumentationMeasuring,
        Backup,
        UserLogin,
    }
}
