namespace Obrinex.GuiExtensions.Dialog
{
    /// <summary>
    /// Standard dialog the GUI shows for an update; NoDialog shows none.
    /// </summary>
    public enum StandardDialogType
    {
        NoDialog,
        ErrorDialog,
        FatalErrorDialog,
        ErrorDialogWithHelp,
        ErrorDialogWithQuestion,
        InfoDialog,
        WarningDialog,
        QuestionDialog,
        DontShowAgainQuestionDialog,
        DontShowAgainInfoDialog,
        RemindSaveDialog,
        QuestionCheckForUpdate,
        QuestionReplaceFileOrCancel
    }
}
