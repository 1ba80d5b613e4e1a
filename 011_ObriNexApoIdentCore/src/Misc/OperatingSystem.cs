/*
 * Platform identifiers with explicit values 0 to 3.
 */
namespace Obrinex.ApoIdentCore.Misc
{
    public enum OperatingSystem
    {
        Windows = 0,
        Linux = 1,
        Mac = 2,
        XBox = 3
    }
}
