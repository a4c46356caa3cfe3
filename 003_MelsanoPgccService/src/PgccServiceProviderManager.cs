/*
 * Registry linking provider type names to descriptors and collecting the configuration sections
 * their options are bound from. AddProviderFactory and Configure may run in either order: each new
 * descriptor is applied to every section already collected, and each new section to every
 * descriptor already registered, so each pair is configured once. GetProviderDescriptor is what
 * PgccServiceFactory uses at runtime to find a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.PgccService
{
	public class PgccServiceProviderManager
	{
		/// <summary>
		/// Type names match case-insensitively; registering the same name again replaces the
		/// descriptor.
		/// </summary>
		readonly Dictionary<string, PgccServiceProviderDescriptor> providers = new(StringComparer.OrdinalIgnoreCase);
		readonly List<IConfigurationSection> configSections = new();

		public void AddProviderFactory<TProviderOptions, TProviderFactory>(IServiceCollection services, string providerTypeName)
			where TProviderOptions : class, new()
			where TProviderFactory : class, IPgccServiceProviderFactory<TProviderOptions>
		{
			var providerDescriptor = new PgccServiceProviderDescriptor
			{
				Configure = (svcs, configSection) =>
				{
					// Each section adds one more configurator singleton for the options type, and
					// options binding runs all of them in turn.
					svcs.AddSingleton<IConfigureOptions<TProviderOptions>>(new PgccServiceProviderConfigurator<TProviderOptions>(configSection));
				},
				// This is static, but it is resolved by the PgccServiceFactory only at runtime
				CreateProvider = (rootServiceProvider, name) =>
				{
					// Options are read per instance name, so named sections bind to the matching
					// named providers.
					var pgccOptions = rootServiceProvider.GetRequiredService<IOptionsMonitor<TProviderOptions>>();
					TProviderOptions options = pgccOptions.Get(name);
					return rootServiceProvider.GetRequiredService<TProviderFactory>().CreateProvider(name, options);
				}
			};
			this.providers[providerTypeName] = providerDescriptor;
			// The factory is transient, so each CreateProvider call resolves a new one.
			services.AddTransient<TProviderFactory>();

			// Configure derived provider from previously added config sections
			foreach (IConfigurationSection configSection in this.configSections)
			{
				providerDescriptor.Configure!(services, configSection);
			}
		}

		public void Configure(IServiceCollection services, IConfigurationSection configSection)
		{
			this.configSections.Add(configSection);

			// Configure derived providers
			foreach (PgccServiceProviderDescriptor provider in this.providers.Values)
			{
				provider.Configure!(services, configSection);
			}
		}

		internal PgccServiceProviderDescriptor GetProviderDescriptor(string providerTypeName)
		{
			if (!this.providers.Any())
			{
				throw new InvalidOperationException("Unable to resolve PgccService provider (no providers registered)");
			}
			if (!this.providers.TryGetValue(providerTypeName, out PgccServiceProviderDescriptor? descriptor))
			{
				throw new InvalidOperationException($"Unable to resolve PgccService provider of type '{providerTypeName}' (registered providers: {string.Join(", ", this.providers.Select(p => p.Key))})");
			}
			return descriptor;
		}
	}
}
