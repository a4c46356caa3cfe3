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
	internal class PgccServiceConfigurator : IConfigureNamedOptions<PgccServiceOptions>, IConfigureOptions<PgccServiceOptions>
	{
		readonly IConfigurationSection rootConfigSection;

		public PgccServiceConfigurator(IConfigurationSection configSection)
		{
			this.rootConfigSection = configSection;
		}

		public void Configure(PgccServiceOptions options) => Configure(Microsoft.Extensions.Options.Options.DefaultName, options);

		public void Configure(string name, PgccServiceOptions options)
		{
			IConfigurationSection configSection;
			// The default name binds the whole root section; any other name binds the child
			// section of that name.
			if (name == Microsoft.Extensions.Options.Options.DefaultName)
			{
				configSection = this.rootConfigSection;
			}
			else
			{
				configSection = this.rootConfigSection.GetSection(name);
				// A missing child section leaves the options unbound, so Type stays empty and
				// PgccServiceFactory rejects that name.
				if (!configSection.Exists()) return;
			}
			configSection.Bind(options);

			// A named section without a Type key uses its own name as the provider type, e.g.
			// section "Foo" resolves provider "Foo".
			if (string.IsNullOrEmpty(options.Type))
			{
				options.Type = name;
			}
		}
	}
}
