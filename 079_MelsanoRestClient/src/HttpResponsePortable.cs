/*
 * Wraps an HttpResponseMessage, copying its status code and a header snapshot at construction. It
 * reads the body as T either by awaiting ReadAsAsyncP or by blocking on it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.RestClient
{
    public class HttpResponsePortable : IDisposable
    {
        HttpResponseMessage httpResponseMessage;

        internal HttpResponsePortable(HttpResponseMessage responseMessage)
        {
            this.httpResponseMessage = responseMessage;
            StatusCode = responseMessage.StatusCode;
            Headers = new HttpResponseHeadersPortable(responseMessage.Headers);
        }

        internal HttpResponseMessage HttpResponseMessage
        {
            get
            {
                return httpResponseMessage;
            }
        }

        public HttpStatusCode StatusCode { get; private set; }
        /// <summary>
        /// Success means a status from 200 through 299, so 204 passes and 304 does not.
        /// </summary>
        public bool IsSuccessStatusCode { get { return (int)StatusCode >= 200 && (int)StatusCode < 300; } }
        public HttpResponseHeadersPortable Headers { get; private set; }

        public T? ReadAs<T>()
        {
            // Runs the read on the thread pool and blocks the caller until it ends. GetResult
            // rethrows the read's own exception rather than an AggregateException.
            return Task.Run(() => httpResponseMessage.Content.ReadAsAsyncP<T>()).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public async Task<T?> ReadAsAsync<T>()
        {
            return await httpResponseMessage.Content.ReadAsAsyncP<T>();
        }

        public void Dispose()
        {
        }
    }
}
