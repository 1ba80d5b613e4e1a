/*
 * Declares two classes with no members beyond a parameterless public constructor.
 */
namespace ObriNex.ApoIdentCore.Query
{
    public class FromToDateEntry
    {
        public FromToDateEntry()
        {
        }
    }

    public class FromToDateFiele
    {
        public FromToDateFiele()
        {
        }
    }
}
