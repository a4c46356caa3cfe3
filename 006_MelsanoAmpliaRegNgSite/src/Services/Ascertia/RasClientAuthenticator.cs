/*
 * Obtains and caches an OAuth2 client-credentials bearer token from the ADSS RAS token endpoint.
 * GetClientTokenAsync serialises access through a one-slot semaphore, so concurrent callers share
 * one token and only one request renews it. The private sender posts form-encoded content, logs
 * request and reply only when sensitive-data logging is enabled, and passes the reply through
 * AdssUtil.CheckResponse before deserialising it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Ascertia.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Services.Ascertia;

public class RasClientAuthenticator(IHttpClientFactory httpClientFactory, IOptions<GeneralConfig> generalConfig, IOptions<AscertiaAdssConfig> adssConfig, ILogger<RasClientAuthenticator> logger)
{
    private readonly IHttpClientFactory httpClientFactory = httpClientFactory;
    private readonly IOptions<GeneralConfig> generalConfig = generalConfig;
    private readonly IOptions<AscertiaAdssConfig> adssConfig = adssConfig;
    private readonly ILogger<RasClientAuthenticator> logger = logger;

    /// <summary>
    /// Shared cached token, written and read only while holding bearerTokenSemaphore.
    /// </summary>
    private BearerToken clientAuthenticationToken;
	/// <summary>
	/// The token is renewed this long before its stated expiry, so callers are not handed a token
	/// that is about to lapse.
	/// </summary>
	private readonly TimeSpan clientAuthenticationTokenRenewAdvance = TimeSpan.FromMinutes(5);

	private readonly SemaphoreSlim bearerTokenSemaphore = new SemaphoreSlim(1, 1);


	/// <summary>
	/// Throws InvalidOperationException before any HTTP work when ADSS configuration is incomplete.
	/// Error bodies become exceptions in CheckResponse, so deserialisation only runs on accepted
	/// replies.
	/// </summary>
	private async Task<T> sendAndCheckResponseAsync<T>(HttpMethod httpMethod, string path, List<KeyValuePair<string, string>> formUrlContent, CancellationToken cancellationToken = default)
	{
        if (!this.adssConfig.Value.IsConfigured())
            throw new InvalidOperationException("Ascertia ADSS is not configured");

        var httpClient = this.httpClientFactory.CreateClient(GetType().FullName);
		httpClient.BaseAddress = new Uri(this.adssConfig.Value.Endpoint);
		httpClient.DefaultRequestHeaders.CacheControl = new() { NoCache = true };
		
		var httpRequest = new HttpRequestMessage(httpMethod, path)
		{
			Content = new FormUrlEncodedContent(formUrlContent)
		};

		if (this.generalConfig.Value.EnableSensitiveDataLogging)
		{
			this.logger.LogDebug("{Method} Request being sent to '{RequestUri}':\n{requestContent}", httpRequest.Method, httpRequest.RequestUri, formUrlContent.ToLogString());
		}

		var response = await httpClient.SendAsync(httpRequest, cancellationToken);
		var stringContent = await response.Content.ReadAsStringAsync(cancellationToken);

		if (this.generalConfig.Value.EnableSensitiveDataLogging)
		{
			this.logger.LogDebug("{Method} Response received from '{RequestUri}'\n{stringContent}", httpRequest.Method, httpRequest.RequestUri, stringContent);
		}

		AdssUtil.CheckResponse(response, stringContent, this.logger, this.generalConfig.Value.EnableSensitiveDataLogging);

		return JsonConvert.DeserializeObject<T>(stringContent);
	}

	#region RASClientAuthenticator

    public async Task<BearerToken> GetClientTokenAsync(CancellationToken cancellationToken = default)
    {
        await this.bearerTokenSemaphore.WaitAsync(cancellationToken);
		try
        {
		    // With ExpiresIn of 3600 seconds, the token is reused until 55 minutes after it was
		    // fetched; after that, the next call requests a new one.
		    if (this.clientAuthenticationToken != null && DateTimeOffset.Now < this.clientAuthenticationToken.ExpiresOn - this.clientAuthenticationTokenRenewAdvance)
		    {
		    	return this.clientAuthenticationToken;
		    }
            
            var formUrlContent = new List<KeyValuePair<string, string>>() {
				new KeyValuePair<string, string>("grant_type", "client_credentials"),
				new KeyValuePair<string, string>("client_id", this.adssConfig.Value.ClientId),
				new KeyValuePair<string, string>("client_secret", this.adssConfig.Value.ClientSecret)
			};
            
		    var responseObject = await this.sendAndCheckResponseAsync<CscAuthenticationResponse>(HttpMethod.Post,
		    	"/adss/service/ras/csc/v1/oauth2/token", formUrlContent, cancellationToken);
		    
		    this.clientAuthenticationToken = new BearerToken(responseObject.AccessToken!, DateTimeOffset.Now + TimeSpan.FromSeconds(responseObject.ExpiresIn));
		    return this.clientAuthenticationToken;
        }
        finally
        {
            // Released in finally so that a failed or cancelled token request does not block later
            // callers.
            this.bearerTokenSemaphore.Release();
        }
	}

	#endregion RASClientAuthenticator
}
