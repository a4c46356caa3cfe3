using Melsano.FaceTec.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Builder for configuring <see cref="FaceTecClient"/> services via dependency injection
    /// 
    /// It will:
    /// - Register necessary services for <see cref="FaceTecClient"/>
    /// - Read FaceTec integration options from application settings using given <see cref="IOptions{TOptions}"/>
    /// - Register <see cref="IFaceTecHttpClient"/> implementation using <see cref="FaceTecHttpClientFactory"/>
    /// </summary>
    public interface IFaceTecClientIntegrationBuilder
    {
        /// <summary>
        /// Exposed so extension methods can add further registrations to the same collection.
        /// </summary>
        IServiceCollection Services { get; }
    }

    /// <summary>
        /// Builder for configuring <see cref="FaceTecClient"/> services via dependency injection
        /// 
        /// It will:
        /// - Register necessary services for <see cref="FaceTecClient"/>
        /// - Read FaceTec integration options from application settings using given <see cref="IOptions{TOptions}"/>
        /// - Register <see cref="IFaceTecHttpClient"/> implementation using <see cref="FaceTecHttpClientFactory"/>
        /// </summary>
    internal class FaceTecClientIntegrationBuilder : IFaceTecClientIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        /// <summary>
        /// Keeps the collection AddFaceTecClient was called on, so fluent calls register into it.
        /// </summary>
        public FaceTecClientIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }

    /// <summary>
    /// Fluent configuration steps for the builder returned by AddFaceTecClient.
    /// </summary>
    public static class FaceTecClientIntegrationBuilderExtensions
    {
        /// <summary>
        /// Uses the given <paramref name="configuration" /> to configure the FaceTec integration options.
        /// This can be called multiple times and the results will be additive.
        /// </summary>
        /// <param name="builder">The <see cref="IFaceTecClientIntegrationBuilder" /> to configure.</param>
        /// <param name="configuration">The configuration to bind against.</param>
        /// <returns>The value of <paramref name="builder" />.</returns>
        public static IFaceTecClientIntegrationBuilder Configure(
            this IFaceTecClientIntegrationBuilder builder,
            IConfigurationSection configuration)
        {
            // Each call adds one more binding for the same options type, applied in registration
            // order. A key bound by a later section overwrites an earlier value, and keys absent
            // from every section keep the class defaults, such as the one-hour
            // ConfigCacheDuration.
            builder.Services.Configure<FaceTecOptions>(configuration);
            return builder;
        }
    }


}
