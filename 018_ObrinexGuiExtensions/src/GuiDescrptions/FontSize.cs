/*
 * Sizes a Font can take: normal or small.
 */
namespace Obrinex.GuiExtensions.GuiDescrptions
{
    public enum FontSize
    {
        NORMAL,
        SMALL
    }
}
