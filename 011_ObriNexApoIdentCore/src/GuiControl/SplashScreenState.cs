/*
 * Lists splash screen states, each tagged with an I18NEnumGetStringAttribute holding English text;
 * None is 0 and the rest run 1 to 5.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCore.GuiControl
{
    public enum SplashScreenState
    {
        [I18NEnumGetStringAttribute("None")]            None = 0,
        [I18NEnumGetStringAttribute("Starting")]        Start,
        [I18NEnumGetStringAttribute("Abort")]           Abort,
        [I18NEnumGetStringAttribute("Finished")]        Finished,
        [I18NEnumGetStringAttribute("Starting warmup")] StartWarmup,
        [I18NEnumGetStringAttribute("Warmup in progress")] WarmupProgress,
    }
}
