/*
 * Thin helpers that send a request through the shared NFEioHttpRestClient and, where needed, turn
 * the response body into a typed object or a raw stream. Derived clients set EndpointUrl in their
 * constructor and build request paths from it, so each helper takes only a path.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.RestClient;

namespace Melsano.NFEio.Client
{
    public class BaseClient
    {
        protected string EndpointUrl { get; set; }

        public NFEioHttpRestClient HttpRestClient { get; }

        internal BaseClient(NFEioHttpRestClient httpRestClient)
        {
            HttpRestClient = httpRestClient;
        }


        /// <summary>
        /// Serializes the request as JSON, then reads the response body as T.
        /// </summary>
        protected async Task<T> PostAndGetResponseAsync<T>(string requestUri, object request)
        {
            var task = await HttpRestClient.PostAsJsonAsync<object>(requestUri, request);
            return await task.Content.ReadAsAsync<T>();
        }

        /// <summary>
        /// The response is awaited but not read, so callers get no body back.
        /// </summary>
        protected async Task DeleteAsync(string requestUri)
        {
            await HttpRestClient.DeleteAsync(requestUri);
        }

        protected async Task PostAsync<T>(string requestUri, T request)
        {
            await HttpRestClient.PostAsJsonAsync(requestUri, request);
        }

        protected async Task<T> GetAsync<T>(string requestUri)
        {
            var task = await HttpRestClient.GetAsync(requestUri);
            return await task.Content.ReadAsAsync<T>();
        }

        /// <summary>
        /// Returns the content stream instead of parsing it, for binary downloads such as PDF or
        /// XML.
        /// </summary>
        protected async Task<Stream> GetStreamAsync(string requestUri)
        {
            var task = await HttpRestClient.GetAsync(requestUri);
            return await task.Content.ReadAsStreamAsync();
        }

    }
}
