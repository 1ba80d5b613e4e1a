/*
 * Two placements of a section title relative to its fields: TOP or LEFT.
 */
namespace Obrinex.GuiExtensions.GuiDescrptions
{
    public enum LabelLocation
    {
        TOP,
        LEFT
    }
}
