/*
 * Minimal contract for a section that can be cleared, reset and checked for completeness.
 */
namespace Obrinex.ApoIdentCore.SectionManager
{
    public interface ISectionManager
    {
        void Clear();
        void Reset();
        bool IsComplete{get;}

    }
}
