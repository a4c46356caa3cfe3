using System.Net.Http;

namespace Melsano.Commons.SmsSender.Zenvia
{
    internal class ZenviaProviderFactory: ISmsSenderProviderFactory<ZenviaOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        public ZenviaProviderFactory(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public ISmsSenderProvider CreateProvider(string name, ZenviaOptions options)
        {
            // Each configured instance gets the named client "Melsano.Commons.SmsSender:<name>",
            // so HTTP settings can be registered per instance.
            return new ZenviaProvider(options, httpClientFactory.CreateClient("Melsano.Commons.SmsSender:" + name));
        }
    }
}
