/*
 * Factory that builds a RemoteManager from the ident and quantifier module settings and the file
 * system. Each argument is nullable and is forwarded exactly as given, so any handling of missing
 * settings happens inside RemoteManager rather than here.
 */
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.Remoting;

#nullable enable

namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
    public sealed class RemoteManagerFactory : IRemoteManagerFactory
    {
        public IRemoteManager Create(IdentModuleSettings? ident_module_settings,
            QuantifierModuleSettings? quantifier_module_settings,
            ApoIdentFileSystem? file_system)
        {
            return new RemoteManager(ident_module_settings, quantifier_module_settings, file_system);
        }
    }
}
