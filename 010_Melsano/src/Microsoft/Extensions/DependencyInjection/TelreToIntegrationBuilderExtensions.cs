using Microsoft.Extensions.Configuration;
using Melsano.TelreTo.Client;

namespace Microsoft.Extensions.DependencyInjection
{
	/// <summary>
	/// Extension methods for the <c>ITelreToIntegrationBuilder</c>
	/// </summary>
	public static class TelreToIntegrationBuilderExtensions
	{
		/// <summary>
		/// Configure TelreTo integration with a configuration.
		/// </summary>
		/// <param name="builder"> The <c>ITelreToIntegrationBuilder</c>. </param>
		/// <param name="configuration">
		/// The configuration section to bind the options to.
		/// </param>
		/// <returns>
		/// A reference to <paramref name="builder"/> so that additional calls can be chained.
		/// </returns>
		public static ITelreToIntegrationBuilder Configure(this ITelreToIntegrationBuilder builder, IConfigurationSection configuration)
		{
			// Binds the section onto TelreToOptions; later Configure calls for the same options
			// run after it and can override its values.
			builder.Services.Configure<TelreToOptions>(configuration);
			return builder;
		}
	}
}
