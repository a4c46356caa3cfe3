using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.PgccService
{
	/// <summary>
	/// These configurator implementations are special, as they will take the complete
	/// "PgccService" configuration section and let the host application decide what
	/// to do with it. These are necessary to support multiple instances of PgccService
	/// configured via "PgccService:Instances".
	/// Also notice that we ARE NOT supporting reload of configuration sections
	/// here for the sake of keeping this lib simple.
	/// </summary>
	public class PgccServiceProviderConfigurator<TProviderOptions> : IConfigureNamedOptions<TProviderOptions>, IConfigureOptions<TProviderOptions>
		where TProviderOptions : class
	{
		readonly IConfigurationSection rootConfigSection;

		public PgccServiceProviderConfigurator(IConfigurationSection configSection)
		{
			this.rootConfigSection = configSection;
		}

		public void Configure(TProviderOptions options) => Configure(Microsoft.Extensions.Options.Options.DefaultName, options);

		/// <summary>
		/// Selects the section the same way as PgccServiceConfigurator, but without the Type
		/// fallback.
		/// </summary>
		public void Configure(string name, TProviderOptions options)
		{
			IConfigurationSection configSection;
			if (name == Microsoft.Extensions.Options.Options.DefaultName)
			{
				configSection = this.rootConfigSection;
			}
			else
			{
				configSection = this.rootConfigSection.GetSection(name);
				// With no matching child section, this configurator leaves the options at their
				// constructor defaults.
				if (!configSection.Exists()) return;
			}
			// Bind overlays only the keys present in the section; absent keys keep their earlier
			// values.
			configSection.Bind(options);
		}
	}
}
