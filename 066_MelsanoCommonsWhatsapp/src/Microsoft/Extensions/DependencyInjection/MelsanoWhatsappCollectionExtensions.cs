/*
 * Entry point that wires the Whatsapp services into a service collection: options, HttpClient
 * support, the sender, the provider factory and one shared provider manager. It returns a builder
 * already loaded with the Meta, Zenvia and Simulator providers.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Melsano.Commons.Whatsapp;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoWhatsappCollectionExtensions
{
	private static T? getServiceFromCollection<T>(IServiceCollection services)
	{
		// Only finds instances registered as objects; a descriptor registered by type or by
		// factory yields null.
		return (T?)services.LastOrDefault(d => d.ServiceType == typeof(T))?.ImplementationInstance;
	}

	private static WhatsappServiceProviderManager getProviderManager(IServiceCollection services)
	{
		return getServiceFromCollection<WhatsappServiceProviderManager>(services) ?? new WhatsappServiceProviderManager();
	}

	public static IWhatsappServicesBuilder AddWhatsappServices(
		this IServiceCollection services,
		Action<WhatsappOptions>? setupAction = null)
	{
		if (services is null)
		{
			throw new ArgumentNullException(nameof(services));
		}
		if (setupAction is not null)
		{
			services.Configure(setupAction);
		}
		services.AddHttpClient();
		var providerManager = getProviderManager(services);
		// TryAddSingleton keeps the first manager, and on a repeated call getProviderManager
		// returns that same instance, so every builder and the factory share one name-to-type map.
		services.TryAddSingleton(providerManager);
		services.AddSingleton<IWhatsappServicesFactory, WhatsappServicesFactory>();
		services.AddSingleton<Melsano.Commons.Whatsapp.Providers.DisabledWhatsappServiceProvider>();
		services.AddSingleton<IWhatsappSender, WhatsappSender>();
		var builder = new WhatsappServicesBuilder(services, providerManager);
		builder.AddStandardProviders();
		return builder;
	}
}
