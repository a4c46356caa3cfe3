/*
 * Decides which Whatsapp provider to use and resolves it from the container. The enabled check and
 * the list of providers that report themselves configured are each computed once and cached. When
 * sending is enabled, the choice goes Type, then FallbackType, then the only registered provider,
 * then the only configured one. When disabled, the disabled provider is used. Whatever is picked
 * must report IsConfigured() as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Commons.Whatsapp.Providers;

namespace Melsano.Commons.Whatsapp;

internal class WhatsappServicesFactory : IWhatsappServicesFactory
{
	private readonly IServiceProvider serviceProvider;
	private readonly IOptions<WhatsappOptions> optionsAccessor;
	private readonly WhatsappServiceProviderManager providerManager;
	private readonly ILogger<WhatsappServicesFactory> logger;

	/// <summary>
	/// Cached on the first call; the factory is a singleton, so later option changes do not flip
	/// it.
	/// </summary>
	private bool? _isEnabled = null;
	public bool IsWhatsappEnabled()
	{
		if (!_isEnabled.HasValue) {
			return (_isEnabled = getIsEnabled()).Value;
		}
		return _isEnabled.Value;
	}

	private List<Type>? _configuredProviders;
	protected List<Type> ConfiguredProviders => _configuredProviders ??= getConfiguredProviders();

	public WhatsappServicesFactory(IServiceProvider serviceProvider)
	{
		this.serviceProvider = serviceProvider;
		this.optionsAccessor = serviceProvider.GetRequiredService<IOptions<WhatsappOptions>>();
		this.providerManager = serviceProvider.GetRequiredService<WhatsappServiceProviderManager>();
		this.logger = serviceProvider.GetRequiredService<ILogger<WhatsappServicesFactory>>();
	}

	public IWhatsappSender GetSender()
	{
		return serviceProvider.GetRequiredService<IWhatsappSender>();
	}

	public IWhatsappServiceProvider GetProvider()
	{
		var options = optionsAccessor.Value;
		Type providerType;
		if (!IsWhatsappEnabled()) {
			// Handle disabled Whatsapp
			providerType = typeof(DisabledWhatsappServiceProvider);
		}
		else {
			var allProviderTypes = providerManager.GetAllProviderTypes();
			if (!allProviderTypes.Any()) {
				throw new InvalidOperationException("Unable to resolve Whatsapp service provider (no providers registered)");
			}
			// FallbackType defaults to "Meta", so with Type empty the branches below run only if
			// FallbackType was cleared; Type "" with FallbackType "Meta" picks the Meta provider.
			if (!string.IsNullOrEmpty(options.Type)) {
				providerType = providerManager.GetProviderType(options.Type);
			}
			else if (!string.IsNullOrEmpty(options.FallbackType)) {
				providerType = providerManager.GetProviderType(options.FallbackType);
			}
			else if (allProviderTypes.Count == 1) {
				providerType = allProviderTypes.First();
			}
			else if (ConfiguredProviders.Count == 1) {
				providerType = ConfiguredProviders.First();
			}
			else {
				throw new InvalidOperationException("Unable to resolve Whatsapp service provider (provider type not configured and multiple providers registered)");
			}
		}
		// A null or false answer throws here, including for a provider chosen by Type.
		var provider = (IWhatsappServiceProvider)serviceProvider.GetRequiredService(providerType);
		if (provider.IsConfigured() != true) {
			throw new InvalidOperationException($"Whatsapp provider {providerType.Name} is not configured");
		}
		return provider;
	}

	private bool getIsEnabled()
	{
		var optionsAnswer = optionsAccessor.Value.IsEnabled();
		if (optionsAnswer.HasValue) {
			return optionsAnswer.Value;
		}

		// Reached only when Disabled is false and Type is empty; sending is then enabled if at
		// least one provider reports itself configured.
		return ConfiguredProviders.Any();
	}

	/// <summary>
	/// Resolves each registered provider just to ask IsConfigured(). A provider that throws on
	/// construction or in the check is logged and left out instead of failing the whole lookup.
	/// </summary>
	private List<Type> getConfiguredProviders()
	{
		var providerTypes = new List<Type>();
		foreach (var providerType in providerManager.GetAllProviderTypes()) {
			try {
				var provider = (IWhatsappServiceProvider)serviceProvider.GetRequiredService(providerType);
				if (provider.IsConfigured() == true) {
					providerTypes.Add(providerType);
				}
			}
			catch (Exception ex) {
				logger.LogWarning(ex, "Error invoking IsConfigured() on " + providerType.FullName);
			}
		}
		return providerTypes;
	}
}
