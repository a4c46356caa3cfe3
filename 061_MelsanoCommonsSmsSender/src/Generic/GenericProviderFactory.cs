/*
 * Creates a GenericProvider for each named configuration, giving it the options and an HttpClient
 * drawn from the injected IHttpClientFactory.
 */
using System.Net.Http;

namespace Melsano.Commons.SmsSender.Generic;

internal class GenericProviderFactory : ISmsSenderProviderFactory<GenericOptions>
{
    private readonly IHttpClientFactory httpClientFactory;

    public GenericProviderFactory(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public ISmsSenderProvider CreateProvider(string name, GenericOptions options)
    {
        // Each call gets a new client instance, and the name links it to any HttpClient settings
        // registered for that configuration.
        return new GenericProvider(options, httpClientFactory.CreateClient($"Melsano.Commons.SmsSender:{name}"));
    }
}
