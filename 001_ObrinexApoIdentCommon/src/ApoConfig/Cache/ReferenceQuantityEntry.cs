/*
 * A reference quantity: its value as text, empty by default, and its unit.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Enums;


namespace Obrinex.ApoIdentCommon.ApoConfig.Cache
{
    public class ReferenceQuantityEntry
    {
        public string QuantityValue { get; set; } = string.Empty;

        public ReferenceQuantityTypes QuatityUnit { get; set; }
    }
}
