/*
 * Sends PDF conversion and validation requests to the configured service endpoint and turns the
 * replies into typed results or a stream. Each public action posts its request as JSON through
 * postAsJsonAsync and sendAsJsonAsync to the lazily created HttpRestClient, then reads the body:
 * JSON replies through CustomReadAsAsync, the bitmap reply as a raw stream. The client hands
 * itself to HttpRestClient as the IRestExceptionBuilder, and BuildExceptionAsync turns an error
 * body into a PdfServiceException. Options are read only when the rest client is first needed, not
 * at construction.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Melsano.PdfService.Api.Conversion;
using Melsano.PdfService.Api.Validation;
using Melsano.RestClient;
using Microsoft.Extensions.Options;

namespace Melsano.PdfService.Client
{
	class PdfServiceClient : IPdfServiceClient, IRestExceptionBuilder
	{
		readonly HttpClient httpClient;

		readonly IOptions<PdfServiceOptions> options;

		readonly Lazy<HttpRestClient> restClient;

		public PdfServiceClient(HttpClient httpClient, IOptions<PdfServiceOptions> options)
		{
			this.httpClient = httpClient;
			this.options = options;
			// Deferring creation means a missing or invalid Endpoint shows up as an exception from
			// new Uri on the first request rather than here; Lazy's default mode builds the client
			// once even under concurrent first calls.
			this.restClient = new Lazy<HttpRestClient>(createRestClient);
		}

		public bool IsConfigured()
		{
			// True only when both ApiKey and Endpoint are non-empty; callers can check this before
			// the first request triggers createRestClient.
			return !string.IsNullOrEmpty(options.Value.ApiKey) &&
			       !string.IsNullOrEmpty(options.Value.Endpoint);
		}

		public async Task<ConvertToPdfAResponse> ConvertToPdfAAsync(
			ConvertToPdfARequest request,
			CancellationToken cancellationToken = default)
		{
			// Routes resolve against Endpoint, e.g. "api/conversions" + "/pdfa" gives
			// "api/conversions/pdfa".
			var httpResponseMessage = await postAsJsonAsync(ApiRoutes.Conversions + "/pdfa", request, cancellationToken).ConfigureAwait(false);

			return await httpResponseMessage.Content.CustomReadAsAsync<ConvertToPdfAResponse>(cancellationToken).ConfigureAwait(false);
		}

		public async Task<System.IO.Stream> ConvertPdfPageToBitmapAsync(
			ConvertPdfPageToBitmapRequest request,
			CancellationToken cancellationToken = default)
		{
			var httpResponseMessage = await postAsJsonAsync(ApiRoutes.Conversions + "/bitmap", request, cancellationToken).ConfigureAwait(false);

			// The body is returned unparsed because it holds image bytes, not JSON.
			return await httpResponseMessage.Content.ReadAsStreamAsync().ConfigureAwait(false);
		}

		public async Task<ValidatePdfAResponse> ValidatePdfAAsync(
			ValidatePdfARequest request,
			CancellationToken cancellationToken = default)
		{
			var httpResponseMessage = await postAsJsonAsync(ApiRoutes.Validations + "/pdfa", request, cancellationToken).ConfigureAwait(false);

			return await httpResponseMessage.Content.CustomReadAsAsync<ValidatePdfAResponse>(cancellationToken).ConfigureAwait(false);
		}

		Task<HttpResponseMessage> postAsJsonAsync<TRequest>(
			string requestUri,
			TRequest request,
			CancellationToken cancellationToken = default,
			Guid? subscriptionId = null)
		{
			return this.sendAsJsonAsync(HttpMethod.Post, requestUri, request, cancellationToken, subscriptionId);
		}

		async Task<HttpResponseMessage> sendAsJsonAsync<TRequest>(
			HttpMethod httpMethod,
			string requestUri,
			TRequest request,
			CancellationToken cancellationToken = default,
			Guid? subscriptionId = null)
		{
			// Checked before restClient.Value is touched, so a null request throws without
			// creating the rest client.
			if(request == null)
				throw new ArgumentNullException(nameof(request));

			var httpRequest = new HttpRequestMessage()
				.WithMethod(httpMethod)
				.WithJsonContent(request);

			return await restClient.Value.SendAsync(requestUri, httpRequest, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Endpoint, ApiKey and Timeout are read here, at first use, and passed along with this
		/// instance as exception builder and the injected HttpClient.
		/// </summary>
		HttpRestClient createRestClient() => new HttpRestClient(new Uri(options.Value.Endpoint), this, options.Value.ApiKey, options.Value.Timeout,
		                                                        AuthTokenTypes.ApiKey, httpClient: httpClient);

		public async Task<Exception> BuildExceptionAsync(HttpMethod verb, Uri uri, HttpContent content)
		{
			// The error body is read as an ErrorModel whose code string becomes the exception's
			// code.
			var newErrorModel = await content.CustomReadAsAsync<Api.ErrorModel>().ConfigureAwait(false);

			return new PdfServiceException(verb, uri, newErrorModel);
		}
	}
}
