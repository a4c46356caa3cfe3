using Melsano.PgccService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Represents a set of static methods for configuring PGCC services in a <see cref="IServiceCollection" />.
    /// </summary>
    public static class MelsanoPgccServiceServiceCollectionExtensions
    {
        /// <summary>
        /// Registers PGCC services in the specified <see cref="IServiceCollection" />.
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection" /> to add services to.</param>
        /// <param name="setupAction">Options setup action.</param>
        /// <returns>An <see cref="IPgccServiceBuilder" /> that can be used to further configure the PGCC services.</returns>
        public static IPgccServiceBuilder AddPgccService(this IServiceCollection services, Action<PgccServiceServicesOptions> setupAction = null)
        {
            if (services == null) { throw new ArgumentNullException(); }

            // Options keep their defaults when no setup action is given.
            if (setupAction != null) { services.Configure(setupAction); }

            // Reuses a manager already registered as an instance, so repeated calls and the
            // returned builder all work on one shared manager.
            var pgccServiceProviderManager = getPgccServiceProviderManager(services);

            services.TryAddSingleton(pgccServiceProviderManager);
            services.AddSingleton<IPgccServiceFactory, PgccServiceFactory>();
            // Transient: each resolution gets a new lazy wrapper, while the factory behind it is a
            // singleton.
            services.AddTransient<IPgccService, LazyLoadedPgccService>();

            return new PgccServiceBuilder(services, pgccServiceProviderManager);
        }

        private static PgccServiceProviderManager getPgccServiceProviderManager(IServiceCollection services)
        {
            var seamlessConnectServiceProviderManager = getServiceFromCollection<PgccServiceProviderManager>(services);

            if (seamlessConnectServiceProviderManager == null)
            {
                seamlessConnectServiceProviderManager = new PgccServiceProviderManager();
            }

            return seamlessConnectServiceProviderManager;
        }


        private static T getServiceFromCollection<T>(IServiceCollection services)
        {
            // The last matching descriptor wins, as in resolution; null when none exists or it was
            // registered by type or factory rather than instance.
            return (T)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
        }
    }
}
