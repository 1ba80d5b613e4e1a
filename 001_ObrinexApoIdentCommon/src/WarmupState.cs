/*
 * Stages and outcomes of a warm-up, including when none is needed or supported.
 */
namespace Obrinex.ApoIdentCommon
{
    public enum WarmupState
    {
        None,
        Begin,
        NoNeed,
        NotSupported,
        WarmingUp,
        Finished,
        Failed
    }
}
