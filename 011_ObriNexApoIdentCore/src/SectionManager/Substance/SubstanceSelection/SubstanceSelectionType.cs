/*
 * How a substance was selected: not at all, third party, or auto-completion.
 */
namespace Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection
{
    public enum SubstanceSelectionType
    {
        None,
        ThirdParty,
        FromAutoCompletion
    }
}
