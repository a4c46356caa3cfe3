/*
 * Creates an SmsEmpresaProvider for each named configuration, passing the endpoint and key options
 * together with an HttpClient from the injected factory.
 */
using System.Net.Http;

namespace Melsano.Commons.SmsSender.SmsEmpresa;

internal class SmsEmpresaProviderFactory : ISmsSenderProviderFactory<SmsEmpresaOptions>
{
    private readonly IHttpClientFactory httpClientFactory;

    public SmsEmpresaProviderFactory(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public ISmsSenderProvider CreateProvider(string name, SmsEmpresaOptions options)
    {
        // The client name is "Melsano.Commons.SmsSender:" plus the configuration name, the same
        // scheme the other provider factories use.
        return new SmsEmpresaProvider(options, httpClientFactory.CreateClient($"Melsano.Commons.SmsSender:{name}"));
    }
}
