/*
 * Registers the PGCC service core in an IServiceCollection. It adds optional options setup, one
 * shared provider manager, a singleton factory and a transient lazily loaded service. It then
 * returns a builder that carries the same collection and manager, so provider registrations chain
 * onto it.
 */
using System;
using System.Linq;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Melsano.PgccService
{
	public static class MelsanoPgccServiceServiceCollectionExtensions
	{
		public static IPgccServiceBuilder AddPgccService(this IServiceCollection services, Action<PgccServiceServicesOptions> setupAction = null)
		{
			if (services == null)
			{
				throw new ArgumentNullException(nameof(services));
			}


			if (setupAction != null)
			{
				services.Configure(setupAction);
			}


			// Reuses a manager instance already in the collection, so a repeated call shares it
			// with earlier builders, and TryAddSingleton then skips registering it again.
			var providerManager = getPgccServiceProviderManager(services);

			services.TryAddSingleton(providerManager);
			services.TryAddSingleton<IPgccServiceFactory, PgccServiceFactory>();
			services.TryAddTransient<IPgccService, LazyLoadedPgccService>();

			return new PgccServiceBuilder(services, providerManager);
		}


		private static PgccServiceProviderManager getPgccServiceProviderManager(IServiceCollection services)
		{
			var providerManager = getServiceFromCollection<PgccServiceProviderManager>(services);

			if (providerManager == null)
			{
				providerManager = new PgccServiceProviderManager();
			}

			return providerManager;
		}


		private static T getServiceFromCollection<T>(IServiceCollection services)
		{
			// Takes the last matching descriptor's instance, and gives null when there is none or
			// when the service was registered by type or factory rather than by instance.
			return (T)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
		}
	}
}
