using System;
using Microsoft.Extensions.DependencyInjection;

namespace Obrinex.ApoIdent.Services;

/// <summary>
/// Keeps the IServiceProvider given at construction and exposes it read-only through
/// IServiceProviderAccessor.
/// </summary>
public class ServiceProviderAccessor : IServiceProviderAccessor
{
    public ServiceProviderAccessor(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;
    public IServiceProvider ServiceProvider { get; }
}
