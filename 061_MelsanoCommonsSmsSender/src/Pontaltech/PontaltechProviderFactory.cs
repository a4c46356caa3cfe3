/*
 * Turns one named configuration into a PontaltechProvider by combining its options with an
 * HttpClient created by the injected factory.
 */
using System.Net.Http;

namespace Melsano.Commons.SmsSender.Pontaltech;

internal class PontaltechProviderFactory : ISmsSenderProviderFactory<PontaltechOptions>
{
    private readonly IHttpClientFactory httpClientFactory;

    public PontaltechProviderFactory(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Nothing is cached here, so two calls with the same name return two separate providers.
    /// </summary>
    public ISmsSenderProvider CreateProvider(string name, PontaltechOptions options)
    {
        return new PontaltechProvider(options, httpClientFactory.CreateClient($"Melsano.Commons.SmsSender:{name}"));
    }
}
