/*
 * Declares the core service: it loads configuration asynchronously from a directory and returns an
 * archive string and the profile manager.
 */
using System.Threading.Tasks;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCore;


namespace Obrinex.ApoIdent.Services
{
    public interface IApoIdentCoreService
    {
        Task<AppControl> InitConfig(string config_dir);
        string GetArchive();
        ApoIdentCommon.ApoConfig.ProfileManager GetProfiles();
    }
}
