namespace Obrinex.GuiExtensions.Dialog
{
    /// <summary>
    /// The user's answer to a dialog: None while no answer was given, Unknown for an answer
    /// without a meaning here.
    /// </summary>
    public enum DialogRespnseType
    {
        None,
        Unknown,
        Ok,
        ResponseYes,
        No,
        ResponseCancel,
        ResponseClose,
        Help,
        Delete
    }
}
