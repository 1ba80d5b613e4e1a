/*
 * Lists the GUI and host actions, and the handler signature that receives them with their
 * argument.
 */
namespace Obrinex.ApoIdentCore.ActionControl
{
    public enum ApoActionType
    {
        CloseWindows,
        BeginExit,
        ContinueExit,
        EndExit,
        UpdateProperties,
        CloseHost
    }

    public delegate void ApoActionHandler(ApoActionArg arg);
}
