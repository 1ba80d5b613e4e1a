/*
 * Report countries, each carrying a StringValue key and a translatable display name.
 */
using Obrinex.Common;
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum ReportCountryType
    {
        /// <summary>
        /// Germany, Usa and Brazil are the only members whose keys end in _default.
        /// </summary>
        [StringValue("de_€_default")]   [I18NEnumGetString("Germany")]
        Germany,

        [StringValue("de_€")]           [I18NEnumGetString("Austria")]
        Austria,

        [StringValue("de_CHF")]         [I18NEnumGetString("Switzerland")]
        Switzerland,

        [StringValue("en_$_default")]   [I18NEnumGetString("USA")]
        Usa,

        [StringValue("pt_BRL_default")] [I18NEnumGetString("Brazil")]
        Brazil,

        [StringValue("en_£")]           [I18NEnumGetString("Great Britain")]
        GreatBritain,
    }
}
