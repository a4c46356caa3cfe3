using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.Sms
{
	public class SmsServiceProviderManager
	{
		/// <summary>
		/// Keys ignore case, so "twilio" and "Twilio" name the same provider.
		/// </summary>
		private Dictionary<string, Type> providers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
		private List<Action<IConfigurationSection>> delayedConfigActions = new List<Action<IConfigurationSection>>();
		private IConfigurationSection configuration;

		/// <summary>
		/// Register a messaging provider.
		/// </summary>
		/// <typeparam name="TProvider">The provider type</typeparam>
		/// <param name="providerTypeName">A unique name to identify the provider type</param>
		public void AddProvider<TProvider>(IServiceCollection services, string providerTypeName)
			where TProvider : class, ISmsServiceProvider
		{
			// A duplicate name overwrites the previous type without error.
			this.providers[providerTypeName] = typeof(TProvider);
		}

		/// <summary>
		/// Register a messaging provider.
		/// </summary>
		/// <typeparam name="TProvider">The provider type</typeparam>
		/// <typeparam name="TProviderOptions">The provider options type</typeparam>
		/// <param name="providerTypeName">A unique name to identify the provider type</param>
		public void AddProvider<TProvider, TProviderOptions>(IServiceCollection services, string providerTypeName)
			where TProvider : class, ISmsServiceProvider
			where TProviderOptions : class
		{
			this.AddProvider<TProvider>(services, providerTypeName);

			// Before Configure runs, the binding is queued and replayed with the section later.
			if (this.configuration != null)
			{
				services.Configure<TProviderOptions>(this.configuration);
			}
			else
			{
				// The captured services collection is used at replay time, so it must still be
				// open for registration.
				this.delayedConfigActions.Add(c => services.Configure<TProviderOptions>(c));
			}
		}

		/// <summary>
		/// Binds option configuration against providers already registered through AddProvider.
		/// Future calls to Configure() will pass through OptionsConfigurationServiceCollectionExtensions call to configure newly added providers.
		/// </summary>
		public void Configure(IServiceCollection services, IConfigurationSection configuration)
		{
			// Only one section may be bound; a second call throws.
			if (this.configuration != null)
			{
				throw new InvalidOperationException("The SMS services configuration has already been set to section " + this.configuration.Key);
			}

			this.configuration = configuration;

			// Queued bindings are replayed in registration order; the queue is not cleared, but a
			// second Configure throws before reaching it.
			foreach (var act in this.delayedConfigActions)
			{
				act(configuration);
			}
		}

		public Type GetProviderType(string providerTypeName)
		{
			if (string.IsNullOrEmpty(providerTypeName))
				throw new ArgumentException("The providerTypeName argument must be filled");

			if (!this.providers.Any())
				throw new InvalidOperationException("Unable to resolve SMS service provider of type '" + providerTypeName + "' (no providers registered)");

			// The error lists registered names to help correct a mistyped Type.
			if (!this.providers.TryGetValue(providerTypeName, out var provider))
				throw new InvalidOperationException("Unable to resolve SMS service provider of type '" + providerTypeName + "' (registered providers: " + String.Join(", ", this.providers.Select(p => p.Key)) + ")");
			
			return provider;
		}

		public List<Type> GetAllProviderTypes()
		{
			return this.providers.Values.ToList();
		}
	}
}
