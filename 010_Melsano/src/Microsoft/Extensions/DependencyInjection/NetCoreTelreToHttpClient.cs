/*
 * Adapts the base HTTP client for dependency injection, reading TelreToOptions through IOptions
 * when the base first asks for them.
 */
using Melsano.TelreTo.Client;
using System.Net.Http;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
	internal class NetCoreTelreToHttpClient : TelreToHttpClient
	{
		public NetCoreTelreToHttpClient(HttpClient httpClient, IOptions<TelreToOptions> options)
			: base(httpClient, optionsAccessor: () => options.Value)
		{
		}
	}
}
