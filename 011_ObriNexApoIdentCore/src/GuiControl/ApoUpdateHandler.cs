/*
 * Delegate for handlers that take one UpdateArgs and return nothing.
 */
namespace Obrinex.ApoIdentCore.GuiControl
{
    public delegate void ApoUpdateHandler(UpdateArgs arg);
}
