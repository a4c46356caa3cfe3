/*
 * Builds a FastPontaltech SMS provider for each named configuration by pairing its options with an
 * HttpClient from the injected factory.
 */
using System.Net.Http;

namespace Melsano.Commons.SmsSender.FastPontaltech;

internal class FastPontaltechProviderFactory : ISmsSenderProviderFactory<FastPontaltechOptions>
{
    private readonly IHttpClientFactory httpClientFactory;

    public FastPontaltechProviderFactory(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public ISmsSenderProvider CreateProvider(string name, FastPontaltechOptions options)
    {
        // The client name is prefixed with the configuration name, so "primary" asks for client
        // "Melsano.Commons.SmsSender:primary" and gets whatever settings are registered for that
        // name.
        return new FastPontaltechProvider(options, httpClientFactory.CreateClient($"Melsano.Commons.SmsSender:{name}"));
    }
}
