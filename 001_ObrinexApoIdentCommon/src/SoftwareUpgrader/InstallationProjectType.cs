/*
 * Installation projects an upgrade can target, each mapped to a StringValue name.
 */
using Obrinex.Common;

namespace Obrinex.ApoIdentCommon.SoftwareUpgrader
{
    public enum InstallationProjectType
    {
        [StringValue("NextStep_Apo-Ident")] NextStepApoIdent,
        [StringValue("IdentModul")] IdentModule,
        [StringValue("QuantifierModul")] QuantifierModule
    }
}
