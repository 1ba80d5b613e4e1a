/*
 * Protocols for exchanging data with third-party software, each with a translatable label.
 */
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange
{
    public enum ProtocolType
    {
        [I18NEnumGetString("Apo-Ident")] ApoIdent,
        [I18NEnumGetString("Dr. Lennartz Laborprogramm")] Lennartz
    }
}
