/*
 * Choices for what a file name starts with, each with a translatable label.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum FilenameStartTypes
    {
        [I18NEnumGetString("Primary substance name")] SubstanceName,
        [I18NEnumGetString("Latin name")] LatinName
    }
}
