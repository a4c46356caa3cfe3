/*
 * Adds POST and PUT extension methods for HttpClient that send a value as a JSON body by awaiting
 * the PostAsJsonAsync and PutAsJsonAsync extensions. Each comes in a string-URI form and a Uri
 * form.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.RestClient
{
    public static class HttpClientExtensionsPortable
    {
        /// <summary>
        /// The P suffix gives these a name of their own, so the call inside binds to the library
        /// extension and not back to this method.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAsJsonAsyncP<T>(this HttpClient client, string requestUri, T value)
        {
            return await client.PostAsJsonAsync(requestUri, value);
        }

        public static async Task<HttpResponseMessage> PostAsJsonAsyncP<T>(this HttpClient client, Uri requestUri, T value)
        {
            return await client.PostAsJsonAsync(requestUri, value);
        }

        public static async Task<HttpResponseMessage> PutAsJsonAsyncP<T>(this HttpClient client, string requestUri, T value)
        {
            return await client.PutAsJsonAsync(requestUri, value);
        }

        public static async Task<HttpResponseMessage> PutAsJsonAsyncP<T>(this HttpClient client, Uri requestUri, T value)
        {
            return await client.PutAsJsonAsync(requestUri, value);
        }
    }
}
