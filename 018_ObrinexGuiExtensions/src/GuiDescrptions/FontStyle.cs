/*
 * Styles a Font can take: normal, bold or italic.
 */
namespace Obrinex.GuiExtensions.GuiDescrptions
{
    public enum FontStyle
    {
        NORMAL,
        BOLD,
        ITALIC
    }
}
