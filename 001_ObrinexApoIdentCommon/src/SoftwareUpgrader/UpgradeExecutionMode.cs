/*
 * Modes an upgrade run can execute in, from none to copying a newer version.
 */
namespace Obrinex.ApoIdentCommon.SoftwareUpgrader
{
    public enum UpgradeExecutionMode
    {
        None,
        LookForUpgrades,
        DownloadUpgrades,
        InstallUpgrades,
        CheckForNewerVersion,
        CopyNewerVersion
    }
}
