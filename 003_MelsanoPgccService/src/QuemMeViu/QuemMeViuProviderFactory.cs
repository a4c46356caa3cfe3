/*
 * Creates QuemMeViu providers, each with a new HttpClient named "Melsano.PgccService:{name}", so
 * client settings can be registered per service name. The new provider owns the client.
 */
using System;
using System.Net.Http;

namespace Melsano.PgccService.QuemMeViu
{
	internal class QuemMeViuProviderFactory : IPgccServiceProviderFactory<QuemMeViuOptions>
	{
		public QuemMeViuProviderFactory(IHttpClientFactory httpClientFactory)
		{
			this.httpClientFactory = httpClientFactory;
		}


		public IPgccServiceProvider CreateProvider(String name, QuemMeViuOptions options)
		{
			var httpClient = this.httpClientFactory.CreateClient($"Melsano.PgccService:{name}");

			return new QuemMeViuProvider(options, httpClient);
		}


		private readonly IHttpClientFactory httpClientFactory;
	}
}
