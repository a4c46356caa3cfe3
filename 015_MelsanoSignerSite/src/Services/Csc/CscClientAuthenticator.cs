/*
 * Gets OAuth2 client-credentials bearer tokens from CSC service endpoints and keeps one cached
 * token per endpoint URI. GetClientTokenAsync lets one caller in at a time through a one-slot
 * semaphore. It returns the cached token while more than five minutes of its lifetime remain.
 * Otherwise it posts the client id and secret as a form to the token path through
 * sendAndCheckResponseAsync, which sends the request, checks the body for a CSC error payload,
 * then checks the HTTP status, and deserializes the JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Csc.Models;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services.Csc;

public class CscClientAuthenticator(IHttpClientFactory httpClientFactory, IOptions<GeneralConfig> generalConfig, ILogger<CscClientAuthenticator> logger)
{
    private readonly IHttpClientFactory httpClientFactory = httpClientFactory;
    private readonly IOptions<GeneralConfig> generalConfig = generalConfig;
    private readonly ILogger<CscClientAuthenticator> logger = logger;

    /// <summary>
    /// Tokens are renewed this long before they expire, so a token issued with a 3600-second
    /// lifetime is reused for about 55 minutes.
    /// </summary>
    private readonly TimeSpan clientAuthenticationTokenRenewAdvance = TimeSpan.FromMinutes(5);
    /// <summary>
    /// One slot only: it guards the plain Dictionary below and lets just one token request run at a
    /// time, across all endpoints.
    /// </summary>
    private readonly SemaphoreSlim bearerTokenSemaphore = new(1, 1);
    private readonly Dictionary<Uri, BearerToken?> clientAuthenticationTokens = [];

    private async Task<T> sendAndCheckResponseAsync<T>(HttpMethod httpMethod, Uri baseAddress, string path, HttpContent? httpContent, CancellationToken cancellationToken = default)
    {
        var requestUri = baseAddress.CombinePath(path);
        using var httpRequest = new HttpRequestMessage(httpMethod, requestUri);
        httpRequest.Content = httpContent;

        // The client is requested by this type's full name, so it uses whatever handler and
        // settings are registered under that name.
        var httpClient = httpClientFactory.CreateClient(GetType().FullName!);
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("{Method} Request being sent to '{RequestUri}'", httpRequest.Method, httpRequest.RequestUri);
        }
        using var response = await httpClient.SendAsync(httpRequest, cancellationToken);
        var stringContent = await response.Content.ReadAsStringAsync(cancellationToken);
        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("{Method} Response received from '{RequestUri}'\n{stringContent}", httpRequest.Method, httpRequest.RequestUri, stringContent);
        }
        // Runs before EnsureSuccessStatusCode, so a non-2xx response that carries a CSC error body
        // surfaces as CscClientException with its code instead of a bare HttpRequestException.
        CscClientException.CheckContent(stringContent, logger, generalConfig.Value.EnableSensitiveDataLogging);
        response.EnsureSuccessStatusCode();
        return JsonConvert.DeserializeObject<T>(stringContent)!;
    }

    public async Task<BearerToken?> GetClientTokenAsync(CscServiceConfig config, CancellationToken cancellationToken = default)
    {
        await bearerTokenSemaphore.WaitAsync(cancellationToken);
        try
        {
            var exists = clientAuthenticationTokens.TryGetValue(config.Endpoint, out var clientAuthenticationToken);
            // Example: a cached token with 4 minutes left fails the check (4 < 5) and falls
            // through to fetch a fresh one.
            if (exists && clientAuthenticationToken != null && DateTimeOffset.Now < clientAuthenticationToken.ExpiresOn - clientAuthenticationTokenRenewAdvance)
            {
                return clientAuthenticationToken;
            }

            var content = new List<KeyValuePair<string, string>>
            {
                new("grant_type", "client_credentials"),
                new("client_id", config.ClientId),
                new("client_secret", config.ClientSecret)
            };
            var response = await sendAndCheckResponseAsync<AuthenticationResponse>(HttpMethod.Post, config.Endpoint, "/csc/v1/oauth2/token", new FormUrlEncodedContent(content), cancellationToken);
            // Expiry is computed from the local clock when the response arrives, plus expires_in
            // seconds; this overwrites any earlier token for the same endpoint.
            clientAuthenticationTokens[config.Endpoint] = new BearerToken(response.AccessToken!, DateTimeOffset.Now + TimeSpan.FromSeconds(response.ExpiresIn));
            return clientAuthenticationTokens[config.Endpoint];
        }
        finally
        {
            // Released in finally, so a failed or cancelled token request does not leave later
            // callers waiting forever.
            bearerTokenSemaphore.Release();
        }
    }
}
