/*
 * Builds a TotalVoiceProvider for each named instance, passing the instance's options and a typed
 * logger. Its HTTP client is named "Melsano.Commons.SmsSender:" plus the instance name, so HTTP
 * settings can be registered for each instance.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;


namespace Melsano.Commons.SmsSender.TotalVoice
{
    internal class TotalVoiceProviderFactory : ISmsSenderProviderFactory<TotalVoiceOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILoggerFactory loggerFactory;

        public TotalVoiceProviderFactory(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            this.httpClientFactory = httpClientFactory;
            this.loggerFactory = loggerFactory;
        }


        public ISmsSenderProvider CreateProvider(string name, TotalVoiceOptions options)
        {
            return new TotalVoiceProvider(
                httpClientFactory.CreateClient("Melsano.Commons.SmsSender:" + name),
                options,
                loggerFactory.CreateLogger<TotalVoiceProvider>());
        }
    }
}
