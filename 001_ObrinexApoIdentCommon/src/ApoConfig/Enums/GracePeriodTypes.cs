/*
 * Units for a grace period, each labelled with singular and plural translatable text; None shows a
 * dash.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum GracePeriodTypes
    {
        [I18NEnumGetPluralString("-", "-")]         None,
        [I18NEnumGetPluralString("Day", "Days")]    Days,
        [I18NEnumGetPluralString("Week", "Weeks")]  Weeks,
        [I18NEnumGetPluralString("Month", "Months")]Months,
        [I18NEnumGetPluralString("Year", "Years")]  Years,
    }
}
