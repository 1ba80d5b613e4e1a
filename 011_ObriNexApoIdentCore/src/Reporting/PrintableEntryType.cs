/*
 * Kinds of printable report entries, with explicit values 0 to 5.
 */
namespace Obrinex.ApoIdentCore.Reporting
{
    public enum PrintableEntryType
    {
        Spacer = 0,
        Label  = 1,
        Output = 2,
        CombinedText = 3,
        Empty= 4,
        LeftSideText = 5,
    }
}
