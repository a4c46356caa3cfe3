/*
 * Registers the SMS services in a dependency injection container. Returns a builder that pairs the
 * service collection with one SmsServiceProviderManager instance, so later provider registrations
 * reach that manager.
 */
using System;
using System.Linq;
using Melsano.Commons.Sms;
using Melsano.Commons.Sms.Providers;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Extension methods for setting up IoC container.
	/// </summary>
	public static class MelsanoSmsServiceCollectionExtensions
	{
		/// <summary>
		/// Register SMS services.
		/// </summary>
		public static ISmsServicesBuilder AddSmsServices(this IServiceCollection services, Action<SmsOptions> setupAction = null)
		{
			if (services == null)
				throw new ArgumentNullException(nameof(services));

			if (setupAction != null)
				services.Configure(setupAction);

			// Reusing an instance already in the collection keeps the providers registered on it,
			// instead of starting from an empty manager.
			var providerManager = getProviderManager(services);

			services.TryAddSingleton(providerManager);

			services.AddSingleton<ISmsServicesFactory, SmsServicesFactory>();

			services.AddSingleton<DisabledSmsServiceProvider>();

			services.AddSingleton<ISmsSender, SmsSender>();

			return new SmsServicesBuilder(services, providerManager);
		}

		private static SmsServiceProviderManager getProviderManager(IServiceCollection services)
		{
			var providerManager = getServiceFromCollection<SmsServiceProviderManager>(services);
			if (providerManager == null)
			{
				providerManager = new SmsServiceProviderManager();
			}

			return providerManager;
		}

		private static T getServiceFromCollection<T>(IServiceCollection services)
		{
			// Takes the last matching descriptor's ImplementationInstance. A descriptor registered
			// by type or by factory yields null here, which leads to a new manager.
			return (T)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
		}
	}

}
