/*
 * Sends REST requests relative to an optional base URI and turns failures into typed exceptions.
 * Every verb method, async or blocking, builds a bare HttpRequestMessage and hands it to
 * SendAsync. SendAsync resolves the URI, adds an authorization header from a fixed token or a
 * per-request callback, adds CustomRequestHeaders and default Accept and Accept-Language values,
 * and sends the request under a timer linked to the caller's token. A send failure becomes
 * RestUnreachableException. A non-2xx response goes through CheckResponseAsync,
 * HandleErrorResponseAsync and CreateExceptionAsync, which read the body into an error model and
 * throw a matching exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.RestClient
{
    public class HttpRestClient
    {
        /// <summary>
        /// Used when the constructor gets no timeout. It limits each request through a cancellation
        /// timer in SendAsync, not through HttpClient.Timeout.
        /// </summary>
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// SendAsync resolves each request path against this base. When it is null, the path stays
        /// a relative Uri, and the HttpClient's own BaseAddress must complete it.
        /// </summary>
        private readonly Uri? endpointUri; // can be null

        /// <summary>
        /// When set, this token takes priority over authenticationCallback and is sent on every
        /// request.
        /// </summary>
        private readonly string? authToken; // can be null

        private readonly AuthTokenTypes authTokenType;

        /// <summary>
        /// Awaited once per request with the resolved URI, but only when no fixed token is set. A
        /// null result sends no credentials.
        /// </summary>
        private readonly Func<Uri, Task<string?>>? authenticationCallback;


        protected HttpClient HttpClient { get; }
        protected IRestExceptionBuilder ExceptionBuilder { get; }

        /// <summary>
        /// Added to every outgoing request after the authorization header. Changes take effect from
        /// the next request sent.
        /// </summary>
        public IDictionary<string, string> CustomRequestHeaders { get; }

        /// <summary>
        /// SendAsync reads this as each request starts, so a change affects later requests only.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// when using AuthTokenTypes.Custom, this is the scheme used in the Authorization header
        /// </summary>
        public string? CustomAuthenticationScheme { get; set; }

        /// <summary>
        /// When set, this replaces the thread's current UI culture as the source of the
        /// Accept-Language header.
        /// </summary>
        public CultureInfo? Culture { get; set; }

        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder) :
            this(endpointUri, exceptionBuilder, null)
        { }

        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder, string? authToken) :
            this(endpointUri, exceptionBuilder, authToken, null)
        { }

        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder, string? authToken, TimeSpan? timeout) :
            this(endpointUri, exceptionBuilder, authToken, timeout, AuthTokenTypes.BearerToken)
        { }

        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder, string? authToken, TimeSpan? timeout, AuthTokenTypes authTokenType) :
            this(endpointUri, exceptionBuilder, authToken, timeout, authTokenType, null)
        { }

        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder, string? authToken, TimeSpan? timeout, AuthTokenTypes authTokenType,
            Func<Uri, Task<string?>>? authenticationCallback) : this(endpointUri, exceptionBuilder, authToken, timeout, authTokenType, authenticationCallback, null)
        { }

        /// <summary>
        /// All the shorter overloads end here. With a null httpClient, the constructor builds one
        /// and asks the virtual GetHttpMessageHandler for a handler. That call runs before any
        /// derived constructor body, so an override cannot rely on fields such a body sets.
        /// </summary>
        public HttpRestClient(Uri? endpointUri, IRestExceptionBuilder exceptionBuilder, string? authToken = null, TimeSpan? timeout = null, AuthTokenTypes authTokenType = AuthTokenTypes.BearerToken,
            Func<Uri, Task<string?>>? authenticationCallback = null, HttpClient? httpClient = null)
        {
            this.endpointUri = endpointUri;
            this.ExceptionBuilder = exceptionBuilder;
            this.authToken = authToken;
            this.authTokenType = authTokenType;
            this.authenticationCallback = authenticationCallback;
            this.CustomRequestHeaders = new Dictionary<string, string>();

            if (timeout != null)
            {
                this.Timeout = timeout.Value;
            }
            else
            {
                this.Timeout = HttpRestClient.DefaultTimeout;
            }

            if (httpClient != null)
            {
                this.HttpClient = httpClient;
            }
            else
            {
                var messageHandler = GetHttpMessageHandler();
                this.HttpClient = (messageHandler != null)
                                    ? new HttpClient(messageHandler)
                                    : new HttpClient();
                // A client built here gets no timeout of its own, so the per-request timer ends
                // the request; a supplied HttpClient keeps its own, and the shorter of the two ends the request.
                this.HttpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            }
        }

#pragma warning disable 1591 // ignore missing XML comments

        /// <summary>
        /// Returns a new client with the same endpoint, exception builder, token, token type and
        /// callback, but with the given timeout. In the new client, CustomRequestHeaders is empty
        /// and CustomAuthenticationScheme and Culture are unset. No HttpClient is passed, so it
        /// builds its own.
        /// </summary>
        public HttpRestClient WithTimeout(TimeSpan timeout)
        {
            return new HttpRestClient(endpointUri, ExceptionBuilder, authToken, timeout, authTokenType, authenticationCallback);
        }

#region Async

        /// <summary>
        /// Each verb creates a request with only its method and any body set, then leaves the URI,
        /// headers and timeout to SendAsync.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(string requestUri, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Get), ct).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Post).WithContent(content), ct).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PostAsJsonAsync<T>(string requestUri, T value, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Post).WithJsonContent(value), ct).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Put).WithContent(content), ct).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> PutAsJsonAsync<T>(string requestUri, T value, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Put).WithJsonContent(value), ct).ConfigureAwait(false);
        }

        public async Task<HttpResponseMessage> DeleteAsync(string requestUri, CancellationToken ct)
        {
            return await SendAsync(requestUri, createRequest(HttpMethod.Delete), ct).ConfigureAwait(false);
        }

        /// <summary>
        /// These overloads pass CancellationToken.None, so only Timeout can end the request early.
        /// </summary>
        public Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return GetAsync(requestUri, CancellationToken.None);
        }

        public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            return PostAsync(requestUri, content, CancellationToken.None);
        }

        public Task<HttpResponseMessage> PostAsJsonAsync<T>(string requestUri, T value)
        {
            return this.PostAsJsonAsync(requestUri, value, CancellationToken.None);
        }

        public Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content)
        {
            return PutAsync(requestUri, content, CancellationToken.None);
        }
        public Task<HttpResponseMessage> PutAsJsonAsync<T>(string requestUri, T value)
        {
            return this.PutAsJsonAsync(requestUri, value, CancellationToken.None);
        }

        public Task<HttpResponseMessage> DeleteAsync(string requestUri)
        {
            return DeleteAsync(requestUri, CancellationToken.None);
        }

        public Task<HttpResponseMessage> SendAsync(string requestUri, HttpRequestMessage request)
        {
            return SendAsync(requestUri, request, CancellationToken.None);
        }

#endregion Async

#region Sync

        /// <summary>
        /// Each blocking method runs its async twin on the thread pool and waits. GetResult
        /// rethrows the original exception unwrapped.
        /// </summary>
        public HttpResponseMessage Get(string requestUri)
        {
            return Task.Run(() => GetAsync(requestUri)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage Post(string requestUri, HttpContent content)
        {
            return Task.Run(() => PostAsync(requestUri, content)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage PostAsJson<T>(string requestUri, T value)
        {
            return Task.Run(() => this.PostAsJsonAsync(requestUri, value)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage Put(string requestUri, HttpContent content)
        {
            return Task.Run(() => PutAsync(requestUri, content)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage PutAsJson<T>(string requestUri, T value)
        {
            return Task.Run(() => this.PutAsJsonAsync(requestUri, value)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage Delete(string requestUri)
        {
            return Task.Run(() => DeleteAsync(requestUri)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public HttpResponseMessage Send(string requestUri, HttpRequestMessage request)
        {
            return Task.Run(() => SendAsync(requestUri, request)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

#endregion Sync
        
#region Helper methods

        /// <summary>
        /// Leaves RequestUri null, as SendAsync requires.
        /// </summary>
        private HttpRequestMessage createRequest(HttpMethod method)
        {
            var request = new HttpRequestMessage();
            request.Method = method;

            return request;
        }

        /// <summary>
        /// Because this sets RequestUri and the check below rejects a set one, a request object can
        /// pass through here only once. A resent request throws InvalidOperationException.
        /// </summary>
        public async Task<HttpResponseMessage> SendAsync(string requestUri, HttpRequestMessage request, CancellationToken ct)
        {
            if (request.RequestUri != null)
            {
                throw new InvalidOperationException("The RequestUri property of the HttpRequestMessage must not be set");
            }

            // Uses standard URI resolution. A base path /api/ plus items/5 gives /api/items/5. A
            // base path /api without a trailing slash gives /items/5. A requestUri starting with /
            // replaces the base path entirely.
            request.RequestUri = (endpointUri != null)
                                    ? new Uri(endpointUri, requestUri)
                                    : new Uri(requestUri, UriKind.Relative);

            // This local shadows the field, so a callback result is never stored, and the next
            // request asks the callback again.
            string? authToken = null;
            if (this.authToken != null)
            {
                authToken = this.authToken;
            }
            else if (authenticationCallback != null)
            {
                authToken = await authenticationCallback(request.RequestUri);
            }

            // With no token, no header of any type is added, and the Custom scheme check below is
            // skipped.
            if (authToken != null)
            {
                switch (authTokenType)
                {
                    case AuthTokenTypes.BearerToken:
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", authToken);
                        break;
                    case AuthTokenTypes.ApiKey:
                        request.Headers.Add("X-Api-Key", authToken);
                        break;
                    case AuthTokenTypes.Custom:
                        // Checked on every request, so setting CustomAuthenticationScheme after
                        // construction is enough.
                        if (string.IsNullOrEmpty(CustomAuthenticationScheme))
                        {
                            throw new InvalidOperationException($"When using {nameof(AuthTokenTypes)}.{AuthTokenTypes.Custom}, you must fill the {nameof(CustomAuthenticationScheme)} property");
                        }
                        request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(CustomAuthenticationScheme, authToken);
                        break;
                    default:
                        throw new NotSupportedException($"Unsupported AuthTokenType: {authTokenType}");
                }
            }

            // Each entry goes through Headers.Add, so a content header name such as Content-Type
            // is rejected here.
            if (CustomRequestHeaders.Any())
            {
                foreach (var kvp in CustomRequestHeaders)
                {
                    request.Headers.Add(kvp.Key, kvp.Value);
                }
            }

            // These defaults only fill in what the caller left empty. Accept becomes
            // application/json unless some Accept value is already present.
            if (!request.Headers.Accept.Any())
            {
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            }

            if (!request.Headers.AcceptLanguage.Any())
            {
                // The invariant culture has an empty Name, so it adds no Accept-Language header.
                var culture = Culture ?? System.Threading.Thread.CurrentThread.CurrentUICulture;
                if (!string.IsNullOrEmpty(culture?.Name))
                {
                    request.Headers.AcceptLanguage.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue(culture.Name));
                }
            }

            HttpResponseMessage httpResponse;
            try
            {

                // A fresh timer starts here, after token lookup, so time spent in
                // authenticationCallback does not count against Timeout. Linking the timer with ct
                // lets either source cancel the send.
                using var ctsTimeout = new CancellationTokenSource(Timeout);
                var ctTimeout = ctsTimeout.Token;
                using var ctsLinked = CancellationTokenSource.CreateLinkedTokenSource(ct, ctTimeout);

                try
                {
                    httpResponse = await this.HttpClient.SendAsync(request, ctsLinked.Token)
                                                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ctTimeout.IsCancellationRequested)
                {
                    // Only a cancel raised by the timer becomes TimeoutException. It is thrown
                    // inside the outer try, so callers receive a RestUnreachableException whose
                    // inner exception is this TimeoutException.
                    throw new TimeoutException(string.Format("The REST request timed out after {0}", this.Timeout));
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                // Any failure other than cancellation is wrapped with the method and URI. This
                // includes a Timeout value that CancellationTokenSource rejects. A cancel from the
                // caller's ct passes through as OperationCanceledException.
                throw new RestUnreachableException(request.Method, request.RequestUri, e);
            }

            // Runs outside the try, so the REST error exceptions it throws are not wrapped as
            // unreachable errors.
            await CheckResponseAsync(request.Method, request.RequestUri, httpResponse).ConfigureAwait(false);

            return httpResponse;
        }

        /// <summary>
        /// Only used when the constructor receives no HttpClient. A null result means a default
        /// HttpClient.
        /// </summary>
        protected virtual HttpMessageHandler? GetHttpMessageHandler()
        {
            return null;
        }

        /// <summary>
        /// HandleErrorResponseAsync always throws, so SendAsync returns only success responses
        /// unless an override changes this.
        /// </summary>
        protected virtual async Task CheckResponseAsync(HttpMethod verb, Uri uri, HttpResponseMessage httpResponse)
        {
            if (!httpResponse.IsSuccessStatusCode)
            {
                await HandleErrorResponseAsync(verb, uri, httpResponse).ConfigureAwait(false);
            }
        }

        protected virtual async Task HandleErrorResponseAsync(HttpMethod verb, Uri uri, HttpResponseMessage httpResponse)
        {
            // A failure while building a specific exception, such as an unreadable body, is
            // dropped. A null result falls back to RestErrorException with the status and no
            // message.
            Exception? exception = null;

            try
            {
                exception = await CreateExceptionAsync(verb, uri, httpResponse);
            }
            catch {} // ignore exception specialization

            if (exception == null)
            {
                exception = new RestErrorException(verb, uri, httpResponse.StatusCode, null);
            }

            throw exception;
        }

        /// <summary>
        /// Returning null tells the caller to use the generic RestErrorException.
        /// </summary>
        protected virtual async Task<Exception?> CreateExceptionAsync(HttpMethod verb, Uri uri, HttpResponseMessage httpResponse)
        {
            if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                // The body is read as a string first, so the raw text can still serve as the
                // message when JSON parsing fails.
                var validationErrorContent = await httpResponse.Content.ReadAsStringAsync();

                try
                {
                    var validationErrorModel = Newtonsoft.Json.JsonConvert.DeserializeObject<RestValidationErrorModel>(validationErrorContent);

                    // Precedence runs from a non-empty ValidationErrors list, to GeneralError, to
                    // Message, to the raw body. A body that parses to null, such as the JSON
                    // literal null, skips all four, and the method returns null.
                    if (validationErrorModel != null)
                    {
                        if (validationErrorModel.ValidationErrors != null && validationErrorModel.ValidationErrors.Any())
                        {
                            return new RestValidationErrorException(verb, uri, validationErrorModel);
                        }
                        else if (!string.IsNullOrEmpty(validationErrorModel.GeneralError))
                        {
                            return new RestGeneralValidationErrorException(verb, uri, validationErrorModel.GeneralError);
                        }
                        else if (!string.IsNullOrEmpty(validationErrorModel.Message))
                        {
                            return new RestErrorException(verb, uri, httpResponse.StatusCode, validationErrorModel.Message);
                        }
                        else
                        {
                            return new RestErrorException(verb, uri, httpResponse.StatusCode, validationErrorContent);
                        }
                    }
                }
                catch {
                    // plain text
                    return new RestErrorException(verb, uri, httpResponse.StatusCode, validationErrorContent);
                }
            }
            else if (httpResponse.StatusCode == HttpStatusCode.NotFound)
            {
                // ReadAsAsyncP throws for a content type no formatter handles.
                // HandleErrorResponseAsync swallows that, which produces the generic exception.
                var resourceNotFoundModel = await httpResponse.Content.ReadAsAsyncP<RestResourceNotFoundModel>().ConfigureAwait(false);

                if (resourceNotFoundModel != null)
                {
                    // The specific exception needs both ResourceName and ResourceId. Without them
                    // Message is used, and with neither the method returns null.
                    if (!string.IsNullOrEmpty(resourceNotFoundModel.ResourceName) && !string.IsNullOrEmpty(resourceNotFoundModel.ResourceId))
                    {
                        return new RestResourceNotFoundException(verb, uri, resourceNotFoundModel.ResourceName!, resourceNotFoundModel.ResourceId!);
                    }
                    else if (!string.IsNullOrEmpty(resourceNotFoundModel.Message))
                    {
                        return new RestErrorException(verb, uri, httpResponse.StatusCode, resourceNotFoundModel.Message);
                    }
                }
            }
            else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
            {
                var forbiddenOperationModel = await httpResponse.Content.ReadAsAsyncP<RestForbiddenOperationModel>().ConfigureAwait(false);
                if (forbiddenOperationModel != null)
                {
                    if (!string.IsNullOrEmpty(forbiddenOperationModel.ResourceName) && !string.IsNullOrEmpty(forbiddenOperationModel.ResourceId))
                    {
                        return new RestForbiddenOperationException(verb, uri, forbiddenOperationModel.ResourceName!, forbiddenOperationModel.ResourceId!, forbiddenOperationModel.Operation);
                    }
                    else if (!string.IsNullOrEmpty(forbiddenOperationModel.Message))
                    {
                        return new RestErrorException(verb, uri, httpResponse.StatusCode, forbiddenOperationModel.Message);
                    }
                }
            }
            else if (ExceptionBuilder != null && (int)httpResponse.StatusCode == 422)
            {
                // Only a 422 reaches the exception builder, and only when one was given. With a
                // null builder, a 422 goes to the general branch below. A null result from the
                // builder also ends in the generic exception.
                return await ExceptionBuilder.BuildExceptionAsync(verb, uri, httpResponse.Content).ConfigureAwait(false);
            }
            else
            {
                // Every other status, 401 and 500 included, uses the general model's Message when
                // it is non-empty.
                var generalErrorModel = await httpResponse.Content.ReadAsAsyncP<RestGeneralErrorModel>().ConfigureAwait(false);
                if (generalErrorModel != null && !string.IsNullOrEmpty(generalErrorModel.Message))
                {
                    return new RestErrorException(verb, uri, httpResponse.StatusCode, generalErrorModel.Message);
                }
            }
            // Reached when no branch produced an exception.
            return null;
        }
#endregion Helper methods

#pragma warning restore 1591 // restore missing XML comments
    }
}
