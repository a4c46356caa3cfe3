/*
 * Wraps one HttpClient to send REST requests to a fixed base endpoint, with async methods for GET,
 * POST, PUT and DELETE and blocking counterparts that run them on the thread pool. Every verb
 * method funnels into sendAsync. It builds the absolute URI, adds the bearer token, the custom
 * headers and a default JSON Accept header, and lets the caller's callback set the body. It also
 * enforces Timeout itself. Transport failures and timeouts reach the caller as
 * RestUnreachableException, while non-2xx responses are turned into typed exceptions by
 * RestClientUtil.CheckResponse using the configured exception builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;

namespace Melsano.RestClient
{
    public class HttpRestClientPortable
    {
        /// <summary>
        /// Used when the constructor receives no timeout; it limits each request, and sendAsync
        /// measures it rather than HttpClient.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Base address that every requestUri is resolved against.
        /// </summary>
        private Uri endpointUri;
        /// <summary>
        /// Passed to CheckResponse for every response; it may be null, and then a 422 status falls
        /// through to the generic error handling.
        /// </summary>
        private IRestExceptionBuilderPortable exceptionBuilder;
        /// <summary>
        /// When non-null, sent as a Bearer Authorization header on every request.
        /// </summary>
        private string authToken;
        private HttpClient httpClient;

        /// <summary>
        /// Added to the headers of every request in sendAsync, before the default Accept check, so
        /// an Accept entry here takes the place of the JSON default.
        /// </summary>
        public IDictionary<string, string> CustomRequestHeaders { get; }

        /// <summary>
        /// Read once when each request starts; changing it affects only requests started
        /// afterwards.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        public HttpRestClientPortable(Uri endpointUri, IRestExceptionBuilderPortable exceptionBuilder, string authToken = null, TimeSpan? timeout = null)
        {
            this.endpointUri = endpointUri;
            this.exceptionBuilder = exceptionBuilder;
            this.authToken = authToken;
            this.CustomRequestHeaders = new Dictionary<string, string>();
            if (timeout.HasValue) { this.Timeout = timeout.Value; } else { this.Timeout = DefaultTimeout; }
            // HttpClient's own timeout is disabled so that the Task.WhenAny race in sendAsync is
            // the only limit and an expired request raises TimeoutException.
            this.httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        /// <summary>
        /// Returns a new client with the same endpoint, exception builder and token but a different
        /// timeout; the copy has its own HttpClient and starts with an empty CustomRequestHeaders,
        /// so headers added to this instance are not carried over.
        /// </summary>
        public HttpRestClientPortable WithTimeout(TimeSpan timeout)
        {
            return new HttpRestClientPortable(endpointUri, exceptionBuilder, authToken, timeout);
        }

        public async Task<HttpResponsePortable> GetAsync(string requestUri)
        {
            return await sendAsync(HttpMethod.Get, requestUri).ConfigureAwait(false);
        }

        /// <summary>
        /// A non-success status throws from GetAsync before any stream is opened.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string requestUri)
        {
            var response = await GetAsync(requestUri);
            return await response.HttpResponseMessage.Content.ReadAsStreamAsync();
        }

        public async Task<HttpResponsePortable> PostAsync(string requestUri)
        {
            return await sendAsync(HttpMethod.Post, requestUri).ConfigureAwait(false);
        }

        /// <summary>
        /// Null content is sent as a POST without a body instead of reaching the body callback.
        /// </summary>
        public async Task<HttpResponsePortable> PostAsync(string requestUri, byte[] content)
        {
            if (content == null)
            {
                return await PostAsync(requestUri);
            }
            return await sendAsync(HttpMethod.Post, requestUri, r =>
            {
                r.WithByteArrayContent(content);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends count bytes starting at offset; unlike the overload above, content is passed on
        /// without a null check.
        /// </summary>
        public async Task<HttpResponsePortable> PostAsync(string requestUri, byte[] content, int offset, int count)
        {
            return await sendAsync(HttpMethod.Post, requestUri, r =>
            {
                r.WithByteArrayContent(content, offset, count);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The callback turns value into a JSON body after all default headers are set.
        /// </summary>
        public async Task<HttpResponsePortable> PostAsJsonAsync<T>(string requestUri, T value)
        {
            return await sendAsync(HttpMethod.Post, requestUri, r =>
            {
                r.WithJsonContent<T>(value);
            }).ConfigureAwait(false);
        }

        public async Task<HttpResponsePortable> PutAsync(string requestUri)
        {
            return await sendAsync(HttpMethod.Put, requestUri).ConfigureAwait(false);
        }

        /// <summary>
        /// Same null handling as the POST overload: null content sends a PUT without a body.
        /// </summary>
        public async Task<HttpResponsePortable> PutAsync(string requestUri, byte[] content)
        {
            if (content == null)
            {
                return await PutAsync(requestUri);
            }
            return await sendAsync(HttpMethod.Put, requestUri, r =>
            {
                r.WithByteArrayContent(content);
            }).ConfigureAwait(false);
        }

        public async Task<HttpResponsePortable> PutAsync(string requestUri, byte[] content, int offset, int count)
        {
            return await sendAsync(HttpMethod.Put, requestUri, r =>
            {
                r.WithByteArrayContent(content, offset, count);
            }).ConfigureAwait(false);
        }

        public async Task<HttpResponsePortable> PutAsJsonAsync<T>(string requestUri, T value)
        {
            return await sendAsync(HttpMethod.Put, requestUri, r =>
            {
                r.WithJsonContent<T>(value);
            }).ConfigureAwait(false);
        }

        public async Task<HttpResponsePortable> DeleteAsync(string requestUri)
        {
            return await sendAsync(HttpMethod.Delete, requestUri).ConfigureAwait(false);
        }

        // NOTE: if authToken is null, then this method skips the Authorization header
        private async Task<HttpResponsePortable> sendAsync(HttpMethod verb, string requestUri, Action<HttpRequestMessage> configureRequest = null)
        {
            var uri = new Uri(endpointUri, requestUri);
            var r = new HttpRequestMessage
            {
                Method = verb,
                RequestUri = uri
            };
            if (authToken != null)
            {
                r.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
            }
            // This runs before the try below, so if HttpRequestHeaders rejects a header name the
            // exception reaches the caller unwrapped.
            if (CustomRequestHeaders.Any())
            {
                foreach (var kv in CustomRequestHeaders)
                {
                    r.Headers.Add(kv.Key, kv.Value);
                }
            }
            if (!r.Headers.Accept.Any())
            {
                r.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }
            // The callback runs last, so it can set the body and adjust any header set above.
            configureRequest?.Invoke(r);

            HttpResponseMessage s;
            try
            {
                // Copied so the exception message reports the value actually used.
                var timeout = this.Timeout;
                using var cts = new System.Threading.CancellationTokenSource();
                var serverTask = this.httpClient.SendAsync(r, cts.Token);
                // Races the send against a delay of the timeout; the first task to finish decides
                // the outcome.
                var completed = await Task.WhenAny(serverTask, Task.Delay(timeout)).ConfigureAwait(false);
                if (completed != serverTask)
                {
                    // Cancels the pending send; the TimeoutException thrown next is caught below
                    // and surfaces as the inner exception of RestUnreachableException.
                    cts.Cancel();
                    throw new TimeoutException("The REST request timed out after " + timeout);
                }
                // The send task has already finished here, so GetResult does not block; if the
                // send faulted it rethrows that error, which the catch wraps.
                s = serverTask.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Any failure before a response exists, including the timeout above and network
                // errors, becomes RestUnreachableException with the verb and resolved URI.
                throw new RestUnreachableException(verb, uri, ex);
            }

            var retVal = new HttpResponsePortable(s);
            // Status checking sits outside the try so the typed exceptions from CheckResponse
            // reach the caller unwrapped; a 2xx response passes through and is returned.
            RestClientUtil.CheckResponse(verb, new Uri(endpointUri, requestUri), retVal, exceptionBuilder);
            return retVal;
        }

        /// <summary>
        /// The blocking methods run the async ones on the thread pool through Task.Run, so the
        /// awaits do not depend on the caller's synchronization context; GetAwaiter().GetResult()
        /// rethrows the original exception rather than an AggregateException.
        /// </summary>
        public HttpResponsePortable Get(string requestUri) { return Task.Run(() => { return GetAsync(requestUri); }).GetAwaiter().GetResult(); }
        public Stream GetStream(string requestUri) { return Task.Run(() => { return GetStreamAsync(requestUri); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable Post(string requestUri) { return Task.Run(() => { return PostAsync(requestUri); }).GetAwaiter().GetResult(); }
        /// <summary>
        /// Non-null content is forwarded to the offset overload as 0 and content.Length, so a
        /// 10-byte array sends all 10 bytes.
        /// </summary>
        public HttpResponsePortable Post(string requestUri, byte[] content) { if (content == null) { return Post(requestUri); } return Post(requestUri, content, 0, content.Length); }
        public HttpResponsePortable Post(string requestUri, byte[] content, int offset, int count) { return Task.Run(() => { return PostAsync(requestUri, content, offset, count); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable PostAsJson<T>(string requestUri, T value) { return Task.Run(() => { return PostAsJsonAsync(requestUri, value); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable Put(string requestUri) { return Task.Run(() => { return PutAsync(requestUri); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable Put(string requestUri, byte[] content) { if (content == null) { return Put(requestUri); } return Put(requestUri, content, 0, content.Length); }
        public HttpResponsePortable Put(string requestUri, byte[] content, int offset, int count) { return Task.Run(() => { return PutAsync(requestUri, content, offset, count); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable PutAsJson<T>(string requestUri, T value) { return Task.Run(() => { return PutAsJsonAsync(requestUri, value); }).GetAwaiter().GetResult(); }
        public HttpResponsePortable Delete(string requestUri) { return Task.Run(() => { return DeleteAsync(requestUri); }).GetAwaiter().GetResult(); }
    }
}
