/*
 * Units for a reference quantity, with translatable short labels.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum ReferenceQuantityTypes
    {
        /// <summary>
        /// None alone uses a plural-aware label, a dash for both forms, unlike the single-string
        /// labels of the other units.
        /// </summary>
        [I18NEnumGetPluralString("-", "-")] None,
        [I18NEnumGetString("mg")]           MilliGramm,
        [I18NEnumGetString("g")]            Gramm,
        [I18NEnumGetString("kg")]           KiloGramm,
        [I18NEnumGetString("ml")]           MilliLitre,
        [I18NEnumGetString("l")]            Litre,
        [I18NEnumGetString("pc")]           Pieces
    }
}
