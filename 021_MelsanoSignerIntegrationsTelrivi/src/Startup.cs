/*
 * Registers the local proxy in dependency injection. The host supplies its own data protector and
 * storage types, and the library's controllers are added so their endpoints are served. The
 * configuration section is bound to the proxy options.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions;
using Melsano.Signer.Integrations.Telrivik.Configuration;
using Melsano.Signer.Integrations.Telrivik.Core;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy;

public static class Startup
{
    /// <summary>
    /// TDataProtector and TDataStorage are concrete host types, registered here as the library's
    /// protection and storage interfaces.
    /// </summary>
    public static IServiceCollection AddTelrivikLocalProxy<TDataProtector, TDataStorage>(
        this IServiceCollection services,
        IConfigurationSection configuration)
        where TDataProtector : class, ITelrivikDataProtector
        where TDataStorage : class, ITelrivikDataStorage
    {
        // Add this library's controllers as an application part
        services.AddControllers()
            .AddApplicationPart(typeof(TelrivikCallbackController).Assembly);

        // Register services and configuration
        services.AddScoped<ITelrivikDataProtector, TDataProtector>();
        // Every registration below is scoped, so each request or scope gets its own instances
        // sharing the same repository and provider.
        services.AddScoped<ITelrivikDataStorage, TDataStorage>();
        services.AddScoped<TelrivikLocalProxyService>();
        services.AddScoped<SessionProvider>();
        services.AddScoped<SessionDataRepository>();
        // Code that depends on ITelrivikClient gets the local proxy client rather than a remote
        // client.
        services.AddScoped<ITelrivikClient, TelrivikLocalProxyClient>();
        // The service reads these options through IOptions.Value once, in its constructor, when
        // each scoped instance is created.
        services.Configure<TelrivikLocalProxyConfiguration>(configuration);
        
        
        return services;
    }

}
