/*
 * Where a remote module is located: locally or at a custom location.
 */
namespace Obrinex.ApoIdentCommon.ApoConfig.Enums
{
    public enum RemoteModuleLocationTypes
    {
        Local,
        Custom
    }
}
