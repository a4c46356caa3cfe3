using Melsano.Datavalid.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class DatavalidIntegrationBuilderExtensions
    {
        /// <summary>
        /// Sets the integration options from the provided configuration section.
        /// </summary>
        /// <param name="builder">The integration builder.</param>
        /// <param name="configuration">The configuration section containing the integration options.</param>
        public static IDatavalidIntegrationBuilder Configure(this IDatavalidIntegrationBuilder builder,
            Microsoft.Extensions.Configuration.IConfigurationSection configuration)
        {
            // Binds the section to DatavalidOptions; the client reads the bound value on first
            // use.
            builder.Services.Configure<DatavalidOptions>(configuration);

            return builder;
        }
    }

    /// <summary>
    /// Carries the service collection so extension methods such as Configure can chain after
    /// AddDatavalid.
    /// </summary>
    internal class DatavalidIntegrationBuilder : IDatavalidIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public DatavalidIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
