/*
 * Fills TrustServicesOptions from a configuration section. The discovery timeout and the
 * sensitive-logging flag override the current values only when present. Each entry under Services
 * is either added to the list or merged into an existing entry with the same name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Pki.BrazilTrustServices {
	internal class TrustServicesConfigurator : IConfigureOptions<TrustServicesOptions> {
		
		private readonly IConfigurationSection configurationSection;

		public TrustServicesConfigurator(IConfigurationSection configurationSection) {
			this.configurationSection = configurationSection;
		}

		public void Configure(TrustServicesOptions options) {
			options.DiscoveryTimeoutSeconds = configurationSection.GetValue<int?>("DiscoveryTimeoutSeconds") ?? options.DiscoveryTimeoutSeconds;
			options.SensitiveDataLoggingEnabled = configurationSection.GetValue<bool?>("SensitiveDataLoggingEnabled") ?? options.SensitiveDataLoggingEnabled;

			if (options.Services == null) {
				options.Services = new List<TrustServiceConfig>();
			}

			var serviceConfigs = new Dictionary<string, TrustServiceConfig>();
			// Binding into a dictionary turns each child key of Services into a service name, so a
			// Services:BirdID section becomes the key "BirdID".
			configurationSection.Bind("Services", serviceConfigs);

			foreach (var entry in serviceConfigs) {

				string serviceName = entry.Key;
				TrustServiceConfig serviceConfig = entry.Value;

				// The string converts implicitly to TrustServiceName, so this match ignores case;
				// entries whose Service is null never match.
				var existing = options.Services.FirstOrDefault(p => p.Service == serviceName);

				if (existing == null) {
					// The section key sets the name, replacing any Service value bound inside the
					// section.
					serviceConfig.Service = serviceName;
					options.Services.Add(serviceConfig);
				} else {
					// Settings missing from this section keep the existing entry's values.
					existing.ClientId = serviceConfig.ClientId ?? existing.ClientId;
					existing.ClientSecret = serviceConfig.ClientSecret ?? existing.ClientSecret;
					existing.Endpoint = serviceConfig.Endpoint ?? existing.Endpoint;
					existing.Provider = serviceConfig.Provider ?? existing.Provider;
					existing.BadgeUrl = serviceConfig.BadgeUrl ?? existing.BadgeUrl;
					existing.ProtocolVariant = serviceConfig.ProtocolVariant ?? existing.ProtocolVariant;
				}

			}

		}

	}

}
