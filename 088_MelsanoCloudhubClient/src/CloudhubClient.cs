using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Melsano.Cloudhub.Api;
using Melsano.RestClient;

namespace Melsano.Cloudhub.Client
{
	/// <summary>
	/// A client for the Cloudhub API
	/// </summary>
	/// <seealso cref="Melsano.Cloudhub.Client.ICloudhubClient" />
	public class CloudhubClient : ICloudhubClient
    {
		/// <summary>
		/// One HttpClient is shared by every instance built with the endpoint/token constructor, so
		/// repeated clients reuse connections instead of opening a new socket pool each time; it is
		/// created on first use and never disposed here.
		/// </summary>
		private static readonly Lazy<HttpClient> sharedHttpClient = new Lazy<HttpClient>(() => new HttpClient());

		private readonly Lazy<CloudhubClientOptions> options;
		private readonly Func<HttpClient> httpClientFactory;
		private readonly Lazy<HttpRestClient> restClient;

		/// <summary>
		/// The internal options
		/// </summary>
		/// <value>
		/// The options.
		/// </value>
		protected CloudhubClientOptions Options => this.options.Value;

		/// <summary>
		/// Gets or sets the rest client.
		/// </summary>
		/// <value>
		/// The rest client.
		/// </value>
		protected HttpRestClient RestClient => this.restClient.Value;


		/// <summary>
		/// Initializes a new instance of the <see cref="CloudhubClient"/> class.
		/// </summary>
		/// <param name="endpointUri">The endpoint URI for the API.</param>
		/// <param name="authToken">The authentication token.</param>
		public CloudhubClient(string endpointUri, string authToken)
			: this(
				() => new CloudhubClientOptions
				{
					Endpoint = endpointUri,
					ApiKey = authToken
				},
				() => sharedHttpClient.Value)
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="CloudhubClient"/> class.
		/// </summary>
		/// <param name="optionsAccessor">The options accessor or factory.</param>
		/// <param name="httpClientFactory">The HTTP client factory.</param>
		public CloudhubClient(Func<CloudhubClientOptions> optionsAccessor, Func<HttpClient> httpClientFactory)
		{
			// Options are read lazily, so the accessor runs at most once per client and only when
			// the first request is made, not at construction.
			this.options = new Lazy<CloudhubClientOptions>(optionsAccessor);
			this.httpClientFactory = httpClientFactory;
			// Building the rest client is deferred too, so a disabled or unconfigured integration
			// only fails when an API method is called, and a client can still be constructed in
			// either state.
			this.restClient = new Lazy<HttpRestClient>(this.createHttpRestClient);
		}

		private HttpRestClient createHttpRestClient()
		{
			// The disabled check comes before the configuration check, so a disabled integration
			// reports as disabled even when it also lacks an endpoint or key.
			if (this.Options.Disabled)
				throw new InvalidOperationException("Cloudhub integration is disabled");

			// An empty key counts as missing; the default endpoint alone is not enough, so ApiKey
			// must always be set.
			if (string.IsNullOrEmpty(this.Options.Endpoint) || string.IsNullOrEmpty(this.Options.ApiKey))
				throw new InvalidOperationException("Cloudhub integration is not configured");

			// The API key is sent as a bearer token in the Authorization header; error responses
			// are turned into CloudhubApiException by the builder.
			return new HttpRestClient(new Uri(this.Options.Endpoint), new CloudhubRestExceptionBuilder(),
				this.Options.ApiKey, authTokenType: AuthTokenTypes.BearerToken,
				httpClient: this.httpClientFactory());
		}

		/// <summary>
		/// Posts to the API and returns the response.
		/// </summary>
		/// <typeparam name="T">The type of response.</typeparam>
		/// <param name="requestUri">The request URI.</param>
		/// <param name="request">The request.</param>
		/// <returns>The <typeparamref name="T"/> response.</returns>
		protected async Task<T> PostAndGetResponseAsync<T>(string requestUri, object request)
		{
			var r = await this.RestClient.PostAsJsonAsync(requestUri, request);
			return await r.Content.ReadAsAsync<T>();
		}

		/// <summary>
		/// Performs a GET request against the API.
		/// </summary>
		/// <typeparam name="T">The type of response.</typeparam>
		/// <param name="requestUri">The request URI.</param>
		/// <returns>The <typeparamref name="T"/> response.</returns>
		protected async Task<T> GetAsync<T>(string requestUri)
		{
			var r = await this.RestClient.GetAsync(requestUri);
			return await r.Content.ReadAsAsync<T>();
		}

		/// <summary>
		/// Creates a user session, with the token included in the response.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>
		/// The session
		/// </returns>
		public async Task<SessionModel> CreateSessionAsync(SessionCreateRequest request)
		{
			return await this.PostAndGetResponseAsync<SessionModel>("api/sessions", request);
		}

		/// <summary>
		/// Gets a value that indicates wether a service is available for a given user identifier.
		/// </summary>
		/// <param name="serviceName">Name of the service.</param>
		/// <param name="identifier">The identifier value.</param>
		/// <param name="identifierType">Type of the identifier.</param>
		/// <returns>
		/// Whether or not the service is available
		/// </returns>
		public async Task<GetServiceAvailabilityResponse> GetServiceAvailabilityAsync(string serviceName,
			string identifier, IdentifierTypes identifierType = IdentifierTypes.TaxId)
		{
			// The identifier is escaped because it goes into the query string, while the service
			// name is placed in the path as given; the enum is written by its name.
			return await this.GetAsync<GetServiceAvailabilityResponse>(
				$"api/sessions/services/{serviceName}/availability?identifier={Uri.EscapeDataString(identifier)}&identifierType={identifierType}");
		}

		/// <summary>
		/// Gets the signer certificate from the response of a successful authentication attempt, given the encoded session.
		/// </summary>
		/// <param name="encodedSession">The encoded session.</param>
		/// <returns>The signer certificate.</returns>
		public async Task<byte[]> GetCertificateAsync(string encodedSession)
		{
			// The session is escaped since encoded sessions can carry characters that are reserved
			// in a query string.
			return await this.GetAsync<byte[]>("api/sessions/certificate?session=" + Uri.EscapeDataString(encodedSession));
		}

		/// <inheritdoc />
		public async Task<CertificateModel> GetCertificateModelAsync(string encodedSession)
		{
			// Same lookup as GetCertificateAsync but against the v2 route, which returns a model
			// instead of raw bytes.
			return await this.GetAsync<CertificateModel>("api/v2/sessions/certificate?session=" + Uri.EscapeDataString(encodedSession));
		}

		/// <summary>
		/// Get the custom state from the response of a successful authentication attempt, given the encoded session.
		/// This attribute is only present if the AuthenticationRequest was initialized with a custom state.
		/// </summary>
		/// <param name="encodedSession">The encoded session.</param>
		/// <returns>The custom state.</returns>
		public async Task<string> GetCustomStateAsync(string encodedSession)
		{
			return await this.GetAsync<string>("api/sessions/custom-state?session=" + Uri.EscapeDataString(encodedSession));
		}

		/// <summary>
		/// Signs the hash.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>The signature, as a DER-encoded PKCS #7 document.</returns>
		public async Task<byte[]> SignHashAsync(SignHashRequest request)
		{
			return await this.PostAndGetResponseAsync<byte[]>("api/sessions/sign-hash", request);
		}
	}
}
