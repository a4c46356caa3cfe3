/*
 * Builds service-invoice clients that share one API key and timeout. Each Create call wraps an
 * HttpClient in a new NFEioHttpRestClient pointed at APIURL, with the key added as the
 * Authorization header.
 */
using System;
using System.Net.Http;

namespace Melsano.NFEio.Client
{
    public class NFEioClientFactory
    {
        internal const string APIURL = "https://api.nfe.io";

        public string ApiKey { get; internal set; }

        private readonly HttpClient httpClient;
        private readonly TimeSpan? timeout;

        public NFEioClientFactory(
            string apiKey,
            HttpClient httpClient = null,
            TimeSpan? timeout = null)
        {
            ApiKey = apiKey;
            this.httpClient = httpClient;
            this.timeout = timeout;
        }

        /// <summary>
        /// Uses the HttpClient given to the constructor, or a new HttpClient on each call when none
        /// was given.
        /// </summary>
        public NFEioServiceInvoices CreateServiceInvoicesClient(string companyId)
            => CreateServiceInvoicesClient(httpClient ?? new HttpClient(), companyId);

        public NFEioServiceInvoices CreateServiceInvoicesClient(HttpClient httpClient, string companyId) 
            => new NFEioServiceInvoices(generateRestClient(httpClient), companyId);


        private NFEioHttpRestClient generateRestClient(HttpClient httpClient)
        {
            var client = new NFEioHttpRestClient(
                new Uri(APIURL),
                new NFEioRestExceptionBuilder(),
                timeout: timeout,
                httpClient: httpClient);
            // The key is sent as the whole header value, with no scheme prefix.
            client.CustomRequestHeaders.Add("Authorization", ApiKey);
            return client;
        }
    }
}
