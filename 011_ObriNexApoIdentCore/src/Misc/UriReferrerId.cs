/*
 * Identifiers for URI referrers, numbered 0 to 3 in declaration order.
 */
namespace Obrinex.ApoIdentCore.Misc
{
    public enum UriReferrerId
    {
        HelpMenu,
        IdentModuleUpdate,
        TeamViewer,
        TransflectanceError
    }
}
