/*
 * Sends Pix API calls over the supplied HttpClient and authenticates each with a cached OAuth
 * bearer token. Every public method builds its request through createHttpRequestAsync, which first
 * obtains a token from getTokenAsync, then sends it and hands the response to
 * deserializeResponseAsync. That method throws GerenciaNetClientException for non-success statuses
 * before any JSON is read. Token renewal runs under a one-slot semaphore and checks again after
 * waiting, so callers that arrive together cause one renewal. Options are resolved lazily and
 * checked on first use, so a disabled or unconfigured setup fails on the first call rather than at
 * construction.
 */
using System.Net;
using System.Text;
using Melsano.GerenciaNet.Api;
using Melsano.GerenciaNet.Api.Authorization;
using Melsano.GerenciaNet.Api.Pix.Request;
using Melsano.GerenciaNet.Api.Pix.Response;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Melsano.GerenciaNet.Client;

public class GerenciaNetClient : IGerenciaNetService
{
	/// <summary>
	/// Shared by request bodies, query strings and response parsing: camelCase names, null
	/// properties omitted, no indentation.
	/// </summary>
	private static readonly JsonSerializerSettings serializerSettings =
		new()
		{
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver = new DefaultContractResolver
			{
				NamingStrategy = new CamelCaseNamingStrategy(),
			},
			Formatting = Formatting.None,
		};

	protected readonly HttpClient HttpClient;
	protected Lazy<GerenciaNetOptions> Options { get; }

	private readonly SemaphoreSlim bearerTokenSemaphore = new(1, 1);

	private BearerToken? bearerToken;

	/// <summary>
	/// Recomputed from the current options on every access; for example, id "a" and secret "b"
	/// encode "a:b" as "YTpi".
	/// </summary>
	private string basicAuthorizationKey => Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Options.Value.ClientId}:{Options.Value.ClientSecret}"));

	internal GerenciaNetClient(HttpClient httpClient, Func<GerenciaNetOptions> optionsAccessor)
	{
		HttpClient = httpClient;
		// The default Lazy mode caches an exception thrown by CheckEnabled, so every later access
		// rethrows that same exception.
		Options = new Lazy<GerenciaNetOptions>(() => optionsAccessor.Invoke().CheckEnabled());
	}

	public async Task<CobrancaResponse> CobrancaImediataAsync(CobrancaImediataRequest request)
	{
		// Null or empty keys are replaced with the configured PixKey, which changes the caller's
		// request object.
		if (string.IsNullOrEmpty(request.ChavePix))
		{
			request.ChavePix = Options.Value.PixKey;
		}

		using var httpRequest = await createHttpRequestAsync(HttpMethod.Post, "v2/cob", request);
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<CobrancaResponse>(httpResponse);
	}

	public async Task<ConsultarPixRecebidosResponse> ConsultarPixRecebidosAsync(ConsultarPixRecebidosRequest request)
	{
		using var httpRequest = await createHttpRequestAsync(HttpMethod.Get, "v2/pix", request);
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<ConsultarPixRecebidosResponse>(httpResponse);
	}

	public async Task<LocationQrCodeResponse> GerarQrCodeLocationAsync(int locationId)
	{
		using var httpRequest = await createHttpRequestAsync(HttpMethod.Get, $"v2/loc/{locationId}/qrcode");
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<LocationQrCodeResponse>(httpResponse);
	}

	public async Task<CobrancaResponse> ConsultarCobrancaAsync(string txId)
	{
		using var httpRequest = await createHttpRequestAsync(HttpMethod.Get, "v2/cob/" + txId);
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<CobrancaResponse>(httpResponse);
	}

	public async Task<SolicitarDevolucaoResponse> SolicitarDevolucaoAsync(string e2eid, string devolucaoId,
		SolicitarDevolucaoRequest request)
	{
		using var httpRequest = await createHttpRequestAsync(HttpMethod.Put, "v2/pix/" + e2eid + "/devolucao/" + devolucaoId, request);
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<SolicitarDevolucaoResponse>(httpResponse);
	}

	public async Task<SolicitarDevolucaoResponse> ConsultarDevolucaoAsync(string e2eid, string devolucaoId)
	{
		using var httpRequest = await createHttpRequestAsync(HttpMethod.Get, "v2/pix/" + e2eid + "/devolucao/" + devolucaoId);
		using var httpResponse = await HttpClient.SendAsync(httpRequest);
		return await deserializeResponseAsync<SolicitarDevolucaoResponse>(httpResponse);
	}


	/// <summary>
	/// A missing token counts as invalid because a null Valid never equals true, so the first call
	/// always renews.
	/// </summary>
	private async Task<string> getTokenAsync()
	{
		if (bearerToken?.Valid != true)
		{
			await renewBearerTokenAsync();
		}

		// Renewal either assigns a token, finds one a concurrent caller stored, or throws, so the
		// token is set here.
		return bearerToken!.Token;
	}

	private async Task renewBearerTokenAsync()
	{
		await bearerTokenSemaphore.WaitAsync();
		try
		{
			// Another caller may have renewed while this one waited on the semaphore, so the token
			// is checked again.
			if (bearerToken?.Valid == true)
			{
				return;
			}

			// The token route sits on the endpoint root and uses the client_credentials grant.
			var request = new HttpRequestMessage(HttpMethod.Post, Options.Value.Endpoint + "/oauth/token")
			{
				Content = new FormUrlEncodedContent(new[] { KeyValuePair.Create("grant_type", "client_credentials") }),
			};
			using (request)
			{
				// The token call authenticates with Basic credentials, not a bearer token.
				request.Headers.Add("Authorization", $"Basic {basicAuthorizationKey}");
				using var response = await HttpClient.SendAsync(request);
				// A failed token call throws here and leaves the previous token in place.
				var token = await deserializeResponseAsync<TokenResponse>(response);
				bearerToken = new BearerToken(token.AccessToken, token.ExpiresIn);
			}
		}
		finally
		{
			// Releasing in finally keeps a failed renewal from blocking every later caller.
			bearerTokenSemaphore.Release();
		}
	}


	private async Task<HttpRequestMessage> createHttpRequestAsync(HttpMethod method, string route, object? content = null)
	{
		var token = await getTokenAsync();
		var message = new HttpRequestMessage(method, Options.Value.Endpoint + "/" + route)
			.WithBearerToken(token);
		if (content != null)
		{
			// With inherit set to false, only a QueryModel attribute declared on the exact runtime
			// type sends the content to the query string; other content becomes a JSON body.
			if (content.GetType().GetCustomAttributes(typeof(QueryModelAttribute), false) is { Length: not 0 })
			{
				// Round-trips the model through JSON into a flat string map with camelCase keys,
				// so null properties leave no key and every remaining property must serialize to a
				// JSON scalar; for example, a model whose Inicio is "x" and whose Fim is null adds
				// ?inicio=x.
				var dict = JsonConvert.DeserializeObject<IDictionary<string, string>>(JsonConvert.SerializeObject(content, serializerSettings));
				message.RequestUri = new Uri(Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(message.RequestUri!.ToString(), dict!));
			}
			else
			{
				message.Content = new StringContent(JsonConvert.SerializeObject(content, serializerSettings), Encoding.UTF8, "application/json");
			}
		}

		return message;
	}

	private async Task<T> deserializeResponseAsync<T>(HttpResponseMessage message)
	{
		// Error statuses throw here, so only success bodies reach deserialization.
		await checkResponseAsync(message);
		var content = await message.Content.ReadAsStringAsync();
		try
		{
			return JsonConvert.DeserializeObject<T>(content, serializerSettings)!;
		}
		catch (Exception ex)
		{
			// The raw body goes into the message so a parse failure shows what the server sent.
			throw new FormatException($"Error deserializing GerenciaNet response: {content}", ex);
		}
	}

	private async Task checkResponseAsync(HttpResponseMessage message)
	{
		// Non-success responses never return normally from this method.
		if (message.IsSuccessStatusCode)
		{
			return;
		}

		GerenciaNetClientException? exception = null;
		try
		{
			var content = await message.Content.ReadAsStringAsync();
			exception = new GerenciaNetClientException(message.RequestMessage!.Method, message.RequestMessage.RequestUri!, message.StatusCode, content);
		}
		finally
		{
			// If reading the body fails, this throw replaces that failure with an exception that
			// carries no content.
			throw exception ?? new GerenciaNetClientException(message.RequestMessage!.Method, message.RequestMessage.RequestUri!, message.StatusCode);
		}
	}
}
