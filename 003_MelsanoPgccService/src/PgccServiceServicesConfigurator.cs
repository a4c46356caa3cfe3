/*
 * Fills PgccServiceServicesOptions from a configuration section: the default service name, whether
 * the root itself defines a service, the names of child services, and the sensitive-logging
 * switch. Values only add names or switch flags on, and never clear what code set earlier.
 */
using System;
using System.Linq;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.PgccService
{
	internal class PgccServiceServicesConfigurator : IConfigureOptions<PgccServiceServicesOptions>
	{
		public PgccServiceServicesConfigurator(IConfigurationSection configurationSection)
		{
			this.configurationSection = configurationSection;
		}


		public void Configure(PgccServiceServicesOptions options)
		{
			var defaultService = this.configurationSection.GetValue<string>("DefaultService");

			if (defaultService != null)
			{
				options.DefaultService = defaultService;
			}


			// A non-empty "Type" directly under the section means the root describes a service
			// itself.
			if (!options.HasDefaultNamedService && SettingKeysIndicatingDefaultNamedService.Any(k => !String.IsNullOrEmpty(this.configurationSection.GetValue<string>(k))))
			{
				options.HasDefaultNamedService = true;
			}


			options.NamedServices ??= new();

			// Child sections that have children of their own count as named services, and names
			// already present in any case are skipped. ToList materializes the names before
			// AddRange because the filter reads the list being extended.
			options.NamedServices.AddRange(
				this.configurationSection.GetChildren().Where(c => c.GetChildren().Any()).Select(c => c.Key)
					.Where(service => !options.NamedServices.Contains(service, StringComparer.OrdinalIgnoreCase))
					.ToList()
			);


			if (!options.EnableSensitiveDataLogging && this.configurationSection.GetValue<bool>("EnableSensitiveDataLogging"))
			{
				options.EnableSensitiveDataLogging = true;
			}
		}


		private readonly IConfigurationSection configurationSection;

		private static readonly String[] SettingKeysIndicatingDefaultNamedService = {
			"Type"
		};
	}
}
