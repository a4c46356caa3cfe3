/*
 * Builds a ComteleProvider for a given name and options, handing it an HttpClient created by the
 * injected factory.
 */
namespace Melsano.Commons.SmsSender.Comtele;

internal class ComteleProviderFactory : ISmsSenderProviderFactory<ComteleOptions>
{
    private readonly System.Net.Http.IHttpClientFactory httpClientFactory;

    public ComteleProviderFactory(System.Net.Http.IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public ISmsSenderProvider CreateProvider(string name, ComteleOptions options)
    {
        // The client name joins the shared prefix and the provider name, e.g.
        // "Melsano.Commons.SmsSender:" + "sms1".
        return new ComteleProvider(options, httpClientFactory.CreateClient(SmsSenderConstants.HttpClientNamePrefix + name));
    }

}
