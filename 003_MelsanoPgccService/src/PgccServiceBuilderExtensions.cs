/*
 * Builder extension methods that register provider factories, bind service, per-service and
 * provider settings from one configuration section, and add the two built-in providers. Each
 * method returns the builder for chaining.
 */
using System;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Melsano.PgccService.OpenConsent;
using Melsano.PgccService.QuemMeViu;

namespace Melsano.PgccService
{
	public static class PgccServiceBuilderExtensions
	{
		public static IPgccServiceBuilder AddProviderFactory<TProviderOptions, TProviderFactory>(this IPgccServiceBuilder builder, String providerType)
			where TProviderOptions : class, new()
			where TProviderFactory : class, IPgccServiceProviderFactory<TProviderOptions>
		{
			// Delegates to the builder's provider manager, which records the factory under
			// providerType.
			builder.ProviderManager.AddProviderFactory<TProviderOptions, TProviderFactory>(builder.Services, providerType);

			return builder;
		}


		public static IPgccServiceBuilder Configure(this IPgccServiceBuilder builder, IConfigurationSection configurationSection)
		{
			// Both configurators read the same section. They are registered with AddSingleton, so
			// calling Configure twice adds both sets, and they run in registration order.
			builder.Services.AddSingleton<IConfigureOptions<PgccServiceServicesOptions>>(new PgccServiceServicesConfigurator(configurationSection));
			builder.Services.AddSingleton<IConfigureOptions<PgccServiceOptions>>(new PgccServiceConfigurator(configurationSection));

			builder.ProviderManager.Configure(builder.Services, configurationSection);

			return builder;
		}


		public static IPgccServiceBuilder AddStandardProviders(this IPgccServiceBuilder builder)
		{
			// QuemMeViu is registered before OpenConsent.
			return builder
				.AddQuemMeViu()
				.AddOpenConsent();
		}
	}
}
