using System;

using Microsoft.Extensions.DependencyInjection;

namespace Melsano.PgccService.QuemMeViu
{
	/// <summary>
	/// <c>IPgccServiceBuilder</c> extensions to configure the QuemMeViu provider implementation
	/// </summary>
	public static class PgccServiceBuilderQuemMeViuExtensions
	{
		/// <summary>
		/// Adds the <see cref="QuemMeViuProvider"/> provider to the <see cref="PgccService"/>
		/// </summary>
		/// <returns>The same <see cref="IPgccServiceBuilder"/> instance for easy method chaining</returns>
		public static IPgccServiceBuilder AddQuemMeViu(this IPgccServiceBuilder builder, Action<QuemMeViuOptions> setupAction = null)
		{
			if (setupAction != null)
			{
				// This configures only the unnamed QuemMeViuOptions instance.
				builder.Services.Configure(setupAction);
			}


			// Registers the IHttpClientFactory that QuemMeViuProviderFactory takes in its
			// constructor; the extra registrations from repeat calls do no harm.
			builder.Services.AddHttpClient();

			// The provider type string is the name configuration uses to pick this factory.
			builder.AddProviderFactory<QuemMeViuOptions, QuemMeViuProviderFactory>(QuemMeViuProvider.ProviderType);

			return builder;
		}
	}
}
