/*
 * Builds a TwilioProvider for each named instance, with a typed logger and the instance's options.
 * The HTTP client is named "Melsano.Commons.SmsSender:" plus the instance name.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;


namespace Melsano.Commons.SmsSender.Twilio
{
    internal class TwilioProviderFactory : ISmsSenderProviderFactory<TwilioOptions>
    {
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILoggerFactory loggerFactory;

        public TwilioProviderFactory(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            this.httpClientFactory = httpClientFactory;
            this.loggerFactory = loggerFactory;
        }


        public ISmsSenderProvider CreateProvider(string name, TwilioOptions options)
        {
            return new TwilioProvider(
                httpClientFactory.CreateClient("Melsano.Commons.SmsSender:" + name),
                options, 
                loggerFactory.CreateLogger<TwilioProvider>());
        }
    }
}
