/*
 * Sends TelreTo API requests over an injected HttpClient. It adds Accept-Language and context-tag
 * headers, then passes the request to a lazily built HttpRestClient. As that client's exception
 * builder, it also turns error responses into typed exceptions. The options accessor is invoked
 * only once, on first use, and its result is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.RestClient;
using Microsoft.Extensions.Options;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Melsano.TelreTo.Client
{
    internal class TelreToHttpClient : IRestExceptionBuilder
    {
	    private readonly HttpClient httpClient;
	    private readonly Func<TelreToOptions> optionsAccessor;
	    private TelreToOptions _options;
		private HttpRestClient _restClient;

		public TelreToOptions Options => _options ?? (_options = optionsAccessor.Invoke());

	    /// <summary>
	    /// Built on first use from Options, so the endpoint, API key and timeout must already be
	    /// configured when the first request is sent. This instance is registered as the client's
	    /// exception builder.
	    /// </summary>
	    protected HttpRestClient RestClient => _restClient ?? (_restClient = new HttpRestClient(
		    endpointUri: new Uri(Options.Endpoint),
		    exceptionBuilder: this,
		    authToken: Options.ApiKey,
		    timeout: Options.Timeout,
		    authTokenType: AuthTokenTypes.ApiKey,
		    httpClient: httpClient));

	    public TelreToHttpClient(HttpClient httpClient, Func<TelreToOptions> optionsAccessor)
	    {
		    this.httpClient = httpClient;
		    this.optionsAccessor = optionsAccessor;
	    }

        public async Task<HttpResponseMessage> SendAsync(
	        string requestUri,
	        HttpRequestMessage request,
	        Dictionary<string, List<string>> tags,
	        CancellationToken cancellationToken)
        {
			// A caller-set Accept-Language is kept. Otherwise the configured culture is used,
			// falling back to the thread's UI culture. The invariant culture has an empty name, so
			// no header is added in that case.
			if (!request.Headers.AcceptLanguage.Any())
            {
                var culture = Options.Culture ?? Thread.CurrentThread.CurrentUICulture;
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(culture.Name));
                }
            }

            // All tags go into one JSON header; a single tag k=v is sent as {"k":["v"]}. Null or
            // empty tags add no header.
            if (tags != null && tags.Count > 0) {
	            var tagsJson = JsonConvert.SerializeObject(tags);
	            request.Headers.Add("X-Context-Tags", tagsJson);
            }

			return await RestClient.SendAsync(requestUri, request, cancellationToken).ConfigureAwait(false);
		}

		public async Task<System.IO.Stream> OpenReadAsync(string location, CancellationToken cancellationToken = default)
		{
			return await httpClient.GetStreamAsync(location);
		}

		public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
		{
			var err = await content.CustomReadAsAsync<ErrorModelV2>().ConfigureAwait(false);
            // Validation failures are raised as a ValidationException carrying the results; all
            // other codes become TelreToExceptionV2.
            if (err.Code == ErrorCodesV2.ValidationFailed)
            {
                return new ValidationException(verb, uri, new ValidationResults(err.ValidationResults));
            }
            return new TelreToExceptionV2(verb, uri, err);
        }
	}
}
