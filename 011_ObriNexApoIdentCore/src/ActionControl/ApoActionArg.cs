/*
 * Carries the requested GUI action and a flag marking it finished.
 */
namespace Obrinex.ApoIdentCore.ActionControl
{
    public class ApoActionArg
    {
        public bool UpdateIsFinished{ get; set; }
        public ApoActionType Action { get; set; }
    }
}
