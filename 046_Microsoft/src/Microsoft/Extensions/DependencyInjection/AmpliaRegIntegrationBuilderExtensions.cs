/*
 * Provides the builder returned when Amplia Reg is registered, plus an extension that binds
 * AmpliaRegOptions from a configuration section. The builder carries only the service collection,
 * so chained calls such as Configure add registrations to the same collection that AddAmpliaReg
 * filled.
 */
using System.Linq;
using Melsano.AmpliaRegNg.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;


namespace Microsoft.Extensions.DependencyInjection {
    /// <summary>
    /// Holds nothing but the IServiceCollection, giving the extension methods a target to chain on.
    /// </summary>
    class AmpliaRegIntegrationBuilder : IAmpliaRegIntegrationBuilder {
        public IServiceCollection Services { get; }
        public AmpliaRegIntegrationBuilder(IServiceCollection services) {
            Services = services;
        }
    }


    /// <summary>
    /// Extension methods used with the <see cref="IAmpliaRegIntegrationBuilder"/> type.
    /// </summary>
    public static class AmpliaRegIntegrationBuilderExtensions {

        /// <summary>
        /// Set up options on the <c>AmpliaRegIntegrationBuilder</c> using an <see cref="IConfigurationSection"/>.
        /// This allows the options object to be bound with data from appsettings.json files and other configuration
        /// sources.
        /// </summary>
        /// <param name="builder">The <see cref="IAmpliaRegIntegrationBuilder"/>.</param>
        /// <param name="configuration">A <see cref="IConfigurationSection"/> referring to node containing options.</param>
        /// <returns>The <paramref name="builder"/>.</returns>
        /// <seealso cref="AmpliaRegOptions"/>
        public static IAmpliaRegIntegrationBuilder Configure(this IAmpliaRegIntegrationBuilder builder, IConfigurationSection configuration) {
            // This registers the binding without running it; values are read when the options are
            // first resolved. Configure actions run in registration order, so a later one
            // overwrites fields set by an earlier setup action.
            builder.Services.Configure<AmpliaRegOptions>(configuration);
            return builder;
        }

    }


}
