/*
 * Fluent registration steps on the Whatsapp builder: binding settings from a configuration
 * section, mapping provider names to types, and the ready-made Meta, Zenvia and Simulator
 * registrations. Each provider step registers the provider class in the container and its name in
 * the shared provider manager. The factory later uses that name to pick a provider by
 * WhatsappOptions.Type.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Commons.Whatsapp.Providers;

namespace Melsano.Commons.Whatsapp;

public static class WhatsappBuilderExtensions
{
	public static IWhatsappServicesBuilder Configure(this IWhatsappServicesBuilder builder, IConfigurationSection configuration)
	{
		// The same section feeds WhatsappOptions and, through the manager, every provider's
		// options class, so all their keys live side by side; a second call throws from the
		// manager.
		builder.Services.Configure<WhatsappOptions>(configuration);
		builder.ProviderManager.Configure(builder.Services, configuration);
		return builder;
	}

	/// <summary>
	/// Only records the name; TProvider must be registered in the container separately, as the Add
	/// methods below do.
	/// </summary>
	public static IWhatsappServicesBuilder AddProvider<TProvider>(this IWhatsappServicesBuilder builder, string providerType)
		where TProvider : class, IWhatsappServiceProvider
	{
		builder.ProviderManager.AddProvider<TProvider>(builder.Services, providerType);
		return builder;
	}

	public static IWhatsappServicesBuilder AddProvider<TProvider, TProviderOptions>(this IWhatsappServicesBuilder builder, string providerType)
		where TProvider : class, IWhatsappServiceProvider
		where TProviderOptions : class
	{
		builder.ProviderManager.AddProvider<TProvider, TProviderOptions>(builder.Services, providerType);
		return builder;
	}


	public static IWhatsappServicesBuilder AddMeta(
		this IWhatsappServicesBuilder builder,
		Action<MetaOptions>? setupAction = null)
	{
		if (setupAction is not null) {
			builder.Services.Configure(setupAction);
		}
		// The typed-client registration also registers MetaWhatsappServiceProvider itself as
		// transient, with an HttpClient injected.
		builder.Services.AddHttpClient<MetaWhatsappServiceProvider>();
		builder.AddProvider<MetaWhatsappServiceProvider, MetaOptions>("Meta");
		builder.Services.AddScoped<MetaWebhookValidationService>();
		return builder;
	}

	public static IWhatsappServicesBuilder AddZenvia(
		this IWhatsappServicesBuilder builder,
		Action<ZenviaOptions>? setupAction = null)
	{
		if (setupAction is not null) {
			builder.Services.Configure(setupAction);
		}
		builder.Services.AddHttpClient<ZenviaWhatsappServiceProvider>();
		builder.AddProvider<ZenviaWhatsappServiceProvider, ZenviaOptions>("Zenvia");
		return builder;
	}

	public static IWhatsappServicesBuilder AddSimulator(
		this IWhatsappServicesBuilder builder,
		Action<WhatsappSimulatorOptions>? setupAction = null)
	{
		if (setupAction is not null) {
			builder.Services.Configure(setupAction);
		}
		builder.Services.AddTransient<SimulatorWhatsappServiceProvider>();
		builder.AddProvider<SimulatorWhatsappServiceProvider, WhatsappSimulatorOptions>("Simulator");
		return builder;
	}

	public static IWhatsappServicesBuilder AddStandardProviders(this IWhatsappServicesBuilder builder)
	{
		return builder.AddMeta()
			.AddZenvia()
			.AddSimulator();
	}
}
