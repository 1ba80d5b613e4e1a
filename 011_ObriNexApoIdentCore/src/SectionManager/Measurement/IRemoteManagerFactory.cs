/*
 * Builds an IRemoteManager from the ident and quantifier module settings plus an
 * ApoIdentFileSystem, keeping the implementation hidden from callers.
 */
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
    public interface IRemoteManagerFactory
    {
         IRemoteManager Create(IdentModuleSettings ident_module_settings, QuantifierModuleSettings quantifier_module_settings, ApoIdentFileSystem file_system);
    }
}
