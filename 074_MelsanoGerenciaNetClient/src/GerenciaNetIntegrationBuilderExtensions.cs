using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.GerenciaNet.Client;

/// <summary>
///  Extension methods for configuring GerenciaNet Integration
/// </summary>
public static class GerenciaNetIntegrationBuilderExtensions
{
    /// <summary>
    /// Configure the required options.
    /// </summary>
    /// <param name="builder">The configuration options builder</param>
    /// <param name="configuration">The configuration section to be applied</param>
    public static IGerenciaNetIntegrationBuilder Configure(this IGerenciaNetIntegrationBuilder builder,
        IConfigurationSection configuration)
    {
        // Binds the section to GerenciaNetOptions; without this call the client sees default
        // options and throws on first use because it is not configured.
        builder.Services.Configure<GerenciaNetOptions>(configuration);
        return builder;
    }
}
