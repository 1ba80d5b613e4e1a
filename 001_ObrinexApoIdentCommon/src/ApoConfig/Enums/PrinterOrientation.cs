/*
 * Clockwise print rotations in 90-degree steps, each with a translatable label; Degree_0 leaves
 * output unrotated.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum PrinterOrientation
    {
        [I18NEnumGetString("Rotate 0°")]        Degree_0,
        [I18NEnumGetString("Rotate 90° clockwise")] Degree_90,
        [I18NEnumGetString("Rotate 180° clockwise")]Degree_180,
        [I18NEnumGetString("Rotate 270° clockwise")]Degree_270
    }
}
