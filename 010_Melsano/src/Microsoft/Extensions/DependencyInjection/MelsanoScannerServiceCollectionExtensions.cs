using System;
using Melsano.TelreTo.Client;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class MelsanoScannerServiceCollectionExtensions
    {
		public static ITelreToIntegrationBuilder AddTelreTo(this IServiceCollection services,
			Action<TelreToOptions> setupAction = null)
		{
			if (setupAction != null)
			{
				services.Configure(setupAction);
			}
			// The typed client gets its HttpClient from the factory; both services below resolve
			// it per instance.
			services.AddHttpClient<NetCoreTelreToHttpClient>();
			// Transient, so each resolution builds a new TelreToService over a new typed client,
			// and per-call tags set on one instance do not leak to another.
			services.AddTransient<ITelreToService>(svcs => {
				var httpClient = svcs.GetRequiredService<NetCoreTelreToHttpClient>();
				return new TelreToService(httpClient);
			});
			// The same TelreToService class serves the biometric interface, so the two
			// registrations yield separate instances.
			services.AddTransient<IRestBioService>(svcs => {
				var httpClient = svcs.GetRequiredService<NetCoreTelreToHttpClient>();
				return new TelreToService(httpClient);
			});
			return new TelreToIntegrationBuilder(services);
		}
	}
}
