/*
 * Gives read-only access to a .NET IServiceProvider for resolving services.
 */
using System;

namespace Obrinex.ApoIdent.Services{

    public interface IServiceProviderAccessor
    {
        IServiceProvider ServiceProvider { get; }
    }

}
