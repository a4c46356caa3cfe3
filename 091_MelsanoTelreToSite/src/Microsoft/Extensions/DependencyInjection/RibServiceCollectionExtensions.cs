using Melsano.TelreTo.Site.Services.Custom.Rib;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A set of extensions methods for dependency injection related to RIB services.
/// </summary>
public static class RibServiceCollectionExtensions
{
    /// <summary>
    /// Enables the services for the RIB customizations.
    /// </summary>
    public static IServiceCollection AddRibServices(this IServiceCollection services, IConfiguration configuration)
    {
        // These services are singletons, so they must not hold request-scoped dependencies.
        services.AddSingleton<RibPdfMarkingService>();
        services.AddSingleton<RibAttributeCertificateIntegrationService>();

        services.AddTransient<RibServiceResolver>();
        services.AddTransient<RibMetadataHandler>();

        // RIB settings bind from the "Rib" section and only take effect when this method is
        // called.
        services.Configure<RibConfig>(configuration.GetSection("Rib"));

        return services;
    }
}
