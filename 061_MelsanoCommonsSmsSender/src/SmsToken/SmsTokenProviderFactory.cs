using System.Net.Http;

namespace Melsano.Commons.SmsSender.SmsToken
{
    internal class SmsTokenProviderFactory: ISmsSenderProviderFactory<SmsTokenOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        public SmsTokenProviderFactory(IHttpClientFactory httpClientFactory)
        {
            this.httpClientFactory = httpClientFactory;
        }
        public ISmsSenderProvider CreateProvider(string name, SmsTokenOptions options)
        {
            // Each configured instance gets the named client "Melsano.Commons.SmsSender:<name>",
            // so HTTP settings can be registered per instance.
            return new SmsTokenProvider(options, httpClientFactory.CreateClient("Melsano.Commons.SmsSender:" + name));
        }
    }
}
