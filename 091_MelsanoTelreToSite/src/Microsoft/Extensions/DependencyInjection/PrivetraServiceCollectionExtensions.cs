using Melsano.TelreTo.Site.Services.Custom.Privetra;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A set of extensions methods for dependency injection related to PRIVETRA services.
/// </summary>
public static class PrivetraServiceCollectionExtensions
{
    /// <summary>
    /// Enables the services for the PRIVETRA customizations.
    /// </summary>
    public static IServiceCollection AddPrivetraServices(this IServiceCollection services, IConfiguration configuration)
    {
        // The marking service is shared for the app's lifetime; the resolver is created anew on
        // each request for it.
        services.AddSingleton<PrivetraPdfMarkingService>();

        services.AddTransient<PrivetraServiceResolver>();

        return services;
    }
}
