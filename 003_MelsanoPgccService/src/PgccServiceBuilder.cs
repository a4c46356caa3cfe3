/*
 * Carries the service collection and the shared provider manager, so registration code can add
 * providers and configuration to both.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.PgccService
{
	internal class PgccServiceBuilder : IPgccServiceBuilder
	{
		public IServiceCollection Services { get; }

		public PgccServiceProviderManager ProviderManager { get; }

		public PgccServiceBuilder(IServiceCollection services, PgccServiceProviderManager providerManager)
		{
			Services = services;
			ProviderManager = providerManager;
		}
	}
}
