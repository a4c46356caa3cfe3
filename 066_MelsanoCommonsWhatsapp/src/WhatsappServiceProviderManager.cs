/*
 * Registry that maps provider names to provider types, and the place where each provider's options
 * get bound to the Whatsapp configuration section. Providers may be added before or after the
 * section is known. If added before, the binding is queued and run by Configure; if added after,
 * it happens at once. Configure may be called only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.Whatsapp;

public class WhatsappServiceProviderManager
{
	/// <summary>
	/// Case-insensitive, so "meta" finds "Meta"; adding a name again replaces its type.
	/// </summary>
	private Dictionary<string, Type> providers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
	private IConfigurationSection? configuration;
	private List<Action<IConfigurationSection>> delayedConfigActions = new List<Action<IConfigurationSection>>();

	public void AddProvider<TProvider>(IServiceCollection services, string providerTypeName)
		where TProvider : class, IWhatsappServiceProvider
	{
		providers[providerTypeName] = typeof(TProvider);
	}

	public void AddProvider<TProvider, TProviderOptions>(IServiceCollection services, string providerTypeName)
		where TProvider : class, IWhatsappServiceProvider
		where TProviderOptions : class
	{
		AddProvider<TProvider>(services, providerTypeName);
		if (configuration is not null) {
			services.Configure<TProviderOptions>(configuration);
		}
		else {
			// The closure captures this call's services, so a queued binding lands in the
			// collection the provider was added to.
			delayedConfigActions.Add(c => {
				services.Configure<TProviderOptions>(c);
			});
		}
	}

	public void Configure(IServiceCollection services, IConfigurationSection configuration)
	{
		// A second call throws, which also keeps queued bindings from running twice.
		if (this.configuration is not null) {
			throw new InvalidOperationException("The Whatsapp services configuration has already been set to section " + this.configuration.Key);
		}
		this.configuration = configuration;
		foreach (var action in delayedConfigActions) {
			action.Invoke(configuration);
		}
	}

	public Type GetProviderType(string providerTypeName)
	{
		// An empty name throws ArgumentException; an unknown name throws with a list of the
		// registered names, such as "registered providers: Meta, Zenvia, Simulator".
		if (string.IsNullOrEmpty(providerTypeName)) {
			throw new ArgumentException($"The {nameof(providerTypeName)} argument must be filled");
		}
		if (!providers.Any()) {
			throw new InvalidOperationException($"Unable to resolve Whatsapp service provider of type '{providerTypeName}' (no providers registered)");
		}
		if(!providers.TryGetValue(providerTypeName, out var serviceType)) {
			throw new InvalidOperationException($"Unable to resolve Whatsapp service provider of type '{providerTypeName}' (registered providers: {string.Join(", ", providers.Select(p => p.Key))})");
		}
		return serviceType;
	}

	public List<Type> GetAllProviderTypes() => providers.Values.ToList();
}
