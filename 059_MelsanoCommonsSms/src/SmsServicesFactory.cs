/*
 * Chooses which registered SMS provider to resolve from the container. The enabled state and the
 * list of providers that report themselves configured are each computed once and cached. When
 * enabled, an explicit Type wins, then FallbackType, then the only registered provider, then the
 * only configured one; any other case throws. When disabled, the provider that throws
 * SmsDisabledException is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Commons.Sms;
using Melsano.Commons.Sms.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.Sms
{
	internal class SmsServicesFactory : ISmsServicesFactory
	{
		private readonly IServiceProvider serviceProvider;
		private readonly IOptions<SmsOptions> optionsAccessor;
		private readonly SmsServiceProviderManager providerManager;
		private readonly ILogger<SmsServicesFactory> logger;

		private bool? _isEnabled;

		public bool IsSmsEnabled()
		{
			bool enabled = _isEnabled.GetValueOrDefault();
			if (!_isEnabled.HasValue)
			{
				enabled = this.getIsEnabled();
				this._isEnabled = enabled;
				return enabled;
			}

			return enabled;
		}

		private List<Type> _configuredProviders;
		/// <summary>
		/// Building this list resolves every registered provider, so it is deferred until a
		/// decision needs it.
		/// </summary>
		protected List<Type> ConfiguredProviders => _configuredProviders ?? (_configuredProviders = this.getConfiguredProviders());

		public SmsServicesFactory(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
			this.optionsAccessor = serviceProvider.GetRequiredService<IOptions<SmsOptions>>();
			this.providerManager = serviceProvider.GetRequiredService<SmsServiceProviderManager>();
			this.logger = serviceProvider.GetRequiredService<ILogger<SmsServicesFactory>>();
		}

		public ISmsSender GetSender()
		{
			return this.serviceProvider.GetRequiredService<ISmsSender>();
		}

		public ISmsServiceProvider GetProvider()
		{
			var options = this.optionsAccessor.Value;

			Type providerType;

			// Being disabled short-circuits before the lookup, so having no registered providers
			// is not an error in that case.
			if (!this.IsSmsEnabled())
			{
				providerType = typeof(DisabledSmsServiceProvider);
			}
			else
			{
				var providerTypes = this.providerManager.GetAllProviderTypes();
				if (!providerTypes.Any())
				{
					throw new InvalidOperationException("Unable to resolve SMS service provider (no providers registered)");
				}

				if (!String.IsNullOrEmpty(options.Type))
				{
					providerType = this.providerManager.GetProviderType(options.Type);
				}
				else if (!String.IsNullOrEmpty(options.FallbackType))
				{
					providerType = this.providerManager.GetProviderType(options.FallbackType);
				}
				else if (providerTypes.Count == 1)
				{
					providerType = providerTypes.First();
				}
				else if (this.ConfiguredProviders.Count == 1)
				{
					providerType = this.ConfiguredProviders.First();
				}
				else
				{
					throw new InvalidOperationException("Unable to resolve SMS service provider (provider type not configured and multiple providers registered)");
				}
			}

			return (ISmsServiceProvider)serviceProvider.GetRequiredService(providerType);
		}
		
		private bool getIsEnabled()
		{
			// Disabled, Enabled or a set Type decides first. Only when none of these gives an
			// answer does sending depend on at least one provider reporting configured.
			var enabled = optionsAccessor.Value.IsEnabled();
			if (enabled.HasValue)
				return enabled.Value;

			return this.ConfiguredProviders.Any();
		}

		private List<Type> getConfiguredProviders()
		{
			var configured = new List<Type>();
			var providerTypes = this.providerManager.GetAllProviderTypes();
			foreach (var providerType in providerTypes)
			{
				try
				{
					// A provider that fails to resolve, or throws from IsConfigured, is logged and
					// left out; only an explicit true counts.
					var provider = (ISmsServiceProvider)serviceProvider.GetRequiredService(providerType);
					if (provider.IsConfigured() == true)
						configured.Add(providerType);
				}
				catch (Exception ex)
				{
					this.logger.LogWarning(ex, "Error invoking IsConfigured() on " + providerType.FullName);
				}
			}

			return configured;
		}
	}
}
