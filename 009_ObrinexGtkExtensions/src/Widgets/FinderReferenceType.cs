/*
 * Three reference kinds, numbered 0 to 2 in order, with ExternalBlack as the default.
 */
namespace Obrinex.GtkExtensions.Widgets
{
    public enum FinderReferenceType
    {
        ExternalBlack,
        ExternalWhiteZenith,
        ExternalInsert
    }
}
