using System.Net.Http;
using Melsano.FaceTec.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Defines the extension methods for the <see cref="IServiceCollection"/>.
/// </summary>
public static class FaceTecServiceCollectionExtensions
{
    /// <summary>
    /// The same name ties the HTTP client registration to the factory lookup below, so both must
    /// change together.
    /// </summary>
    private const string ClientName = "FaceTec";    

    /// <summary>
    /// Registers the FaceTec services.
    /// </summary>
    /// <param name="services">The <see cref="IServiceCollection"/>.</param>
    /// <returns>The <see cref="IFaceTecIntegrationBuilder"/>.</returns>
    public static IFaceTecIntegrationBuilder AddFaceTec(this IServiceCollection services)
    {
        _ = services.AddHttpClient(ClientName);

        // Registered as a singleton, so one FaceTecClient and its HttpClient live for the whole
        // app lifetime.
        services.AddSingleton<IFaceTecService, FaceTecClient>(serviceProvider =>
        {
            var options = serviceProvider.GetRequiredService<IOptions<FaceTecOptions>>();
            return new FaceTecClient(
                serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient(ClientName),
                () => options.Value);
        });

        // Returning the builder lets Configure be chained onto AddFaceTec.
        return new FaceTecIntegrationBuilder(services);
    }
}

/// <summary>
/// Defines the extension methods for the <see cref="IFaceTecIntegrationBuilder"/>.
/// </summary>
public static class FaceTecIntegrationBuilderExtensions
{
    /// <summary>
    /// Configures the FaceTec options.
    /// </summary>
    /// <param name="builder">The <see cref="IFaceTecIntegrationBuilder"/>.</param>
    /// <param name="configuration">The <see cref="IConfigurationSection"/>.</param>
    /// <returns>The <see cref="IFaceTecIntegrationBuilder"/>.</returns>
    public static IFaceTecIntegrationBuilder Configure(this IFaceTecIntegrationBuilder builder,
        IConfigurationSection configuration)
    {
        // Binds FaceTecOptions from the section; without this call the options resolve with
        // default values.
        _ = builder.Services.Configure<FaceTecOptions>(configuration);
        return builder;
    }
}

internal class FaceTecIntegrationBuilder : IFaceTecIntegrationBuilder
{
    public IServiceCollection Services { get; }

    public FaceTecIntegrationBuilder(IServiceCollection services)
    {
        Services = services;
    }
}
