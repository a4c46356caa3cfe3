/*
 * Supplies OAuth2 client-credentials bearer tokens for each Acertpix service type and caches them
 * in memory. GetTokenAsync returns a cached token while it has more than an hour left; otherwise
 * it renews. Renewal takes a per-type semaphore, checks the cache again, then posts the
 * credentials to /OAuth2/Token. It stores the result with an absolute expiry, so later callers
 * reuse it until the renewal margin is reached.
 */
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services.Acertpix;

public class AcertpixAuthenticator : IAcertpixAuthenticator
{
    private IHttpClientFactory httpClientFactory;
    private IOptions<AcertpixConfig> acertPixConfig;
    private IOptions<GeneralConfig> generalConfig;
    private readonly ILogger<AcertpixAuthenticator> logger;

    /// <summary>
    /// A token counts as expired this long before its real expiry. With expires_in 7200 it is
    /// reused for about the first hour only. With expires_in of 3600 or less it is never reused, so
    /// every call renews.
    /// </summary>
    private readonly TimeSpan tokenRenewAdvance;

    /// <summary>
    /// Holds one single-slot semaphore per service type, so renewals of different types do not
    /// block each other.
    /// </summary>
    private readonly ConcurrentDictionary<AcertpixServiceTypes, SemaphoreSlim> tokenSemaphores;
    private readonly ConcurrentDictionary<AcertpixServiceTypes, TokenInfo> tokenCache;

    public AcertpixAuthenticator(
        IHttpClientFactory httpClientFactory,
        IOptions<AcertpixConfig> acertPixConfig,
        IOptions<GeneralConfig> generalConfig,
        ILogger<AcertpixAuthenticator> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.acertPixConfig = acertPixConfig;
        this.generalConfig = generalConfig;
        this.logger = logger;
        this.tokenRenewAdvance = TimeSpan.FromHours(1);
        this.tokenSemaphores = new ConcurrentDictionary<AcertpixServiceTypes, SemaphoreSlim>();
        this.tokenCache = new ConcurrentDictionary<AcertpixServiceTypes, TokenInfo>();
    }

    public async Task<TokenInfo> GetTokenAsync(AcertpixServiceTypes type, CancellationToken cancellationToken = default)
    {
        // Check cache first
        if (tryGetValidToken(type, out var cachedToken))
            return cachedToken;

        // Need to renew token
        return await renewBearerTokenAsync(type, cancellationToken);
    }

    /// <summary>
    /// Attempts to get a valid cached token for the specified service type.
    /// </summary>
    private bool tryGetValidToken(AcertpixServiceTypes type, out TokenInfo token)
    {
        var cachedToken = tokenCache.GetValueOrDefault(type);
        // Compares local time against ExpiresOn minus the renewal margin; a missing entry or a
        // token inside the margin is reported as not valid.
        if (cachedToken != null && DateTimeOffset.Now < cachedToken.ExpiresOn - tokenRenewAdvance)
        {
            token = cachedToken;
            return true;
        }

        token = null;
        return false;
    }

    /// <summary>
    /// Renews the bearer token for a specific <see cref="AcertpixServiceTypes"/> using per-type semaphore for thread safety.
    /// </summary>
    private async Task<TokenInfo> renewBearerTokenAsync(AcertpixServiceTypes type, CancellationToken cancellationToken = default)
    {
        // Get or create semaphore for this service type
        var semaphore = tokenSemaphores.GetOrAdd(type, _ => new SemaphoreSlim(1, 1));
        
        // Cancellation can end the wait before the semaphore is acquired. In that case the try
        // block is never entered and nothing is released.
        await semaphore.WaitAsync(cancellationToken);

        try
        {
            // Double-check if token was renewed while waiting for semaphore
            if (tryGetValidToken(type, out var cachedToken))
                return cachedToken;

            var authenticationResponse = await getClientAuthenticationAsync(type, cancellationToken);
            var expiresIn = TimeSpan.FromSeconds(authenticationResponse.ExpiresIn);
            // Expiry is stored as an absolute time taken when the response arrives, not when the
            // request was sent.
            var tokenInfo = new TokenInfo(authenticationResponse.TokenType, authenticationResponse.AccessToken, DateTimeOffset.Now + expiresIn);
            
            // The cache is written only while the semaphore is held, but tryGetValidToken reads it
            // without the lock.
            tokenCache[type] = tokenInfo;

            logger.LogInformation("Acquired new Acertpix token valid for {ExpiresIn}", expiresIn);

            return tokenInfo;
        }
        finally
        {
            semaphore.Release();
        }
    }

    private async Task<AuthenticationResponse> getClientAuthenticationAsync(AcertpixServiceTypes type, CancellationToken cancellationToken = default)
    {
        var config = acertPixConfig.Value.GetCredentialConfig(type);

        // An unconfigured type fails with a plain Exception before any HTTP call is made.
        if (!config.IsConfigured())
            throw new Exception($"{type} is not configured");

        // The named client is keyed by this class's full type name. Its BaseAddress is set from
        // configuration on every call.
        var client = httpClientFactory.CreateClient(GetType().FullName);
        client.BaseAddress = new Uri(acertPixConfig.Value.Endpoint);

        var accountInfo = new AuthenticationRequest
        {
            Scope = "api",
            GrantType = "client_credentials",
            ClientId = config.ClientId,
            ClientSecret = config.ClientSecret,
        };

        var json = JsonConvert.SerializeObject(accountInfo);
        var postContent = new StringContent(json, Encoding.UTF8, "application/json");

        var httpRequest = new HttpRequestMessage(HttpMethod.Post, "/OAuth2/Token")
        {
            Content = postContent
        };

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            // Only a copy with the secret replaced by asterisks is logged; the real request body
            // is left unchanged.
            var loggedJson = JsonConvert.SerializeObject(new AuthenticationRequest
            {
                Scope = accountInfo.Scope,
                GrantType = accountInfo.GrantType,
                ClientId = accountInfo.ClientId,
                ClientSecret = "***",
            });
            logger.LogDebug("{Method} Request being sent to '{RequestUri}':\n{requestContent}", httpRequest.Method, httpRequest.RequestUri, loggedJson);
        }

        var httpResponse = await client.SendAsync(httpRequest, cancellationToken);

        var responseContent = await httpResponse.Content.ReadAsStringAsync(cancellationToken);

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("{Method} Response received from '{RequestUri}':\n{stringContent}", httpRequest.Method, httpRequest.RequestUri, responseContent);
        }

        if (httpResponse.IsSuccessStatusCode)
        {
            return JsonConvert.DeserializeObject<AuthenticationResponse>(responseContent);
        }
        else
        {
            logger.LogError("Failed acertpix authentication with {StatusCode}. {Response}", httpResponse.StatusCode, responseContent);
            // A non-success status is logged with its body and raised with the status code. The
            // message then reads "HTTP <code>: ..." by way of AcertpixException.
            throw new AcertpixException($"Falha ao autenticar no serviço de validação de documentos '{type}'", (int)httpResponse.StatusCode);
        }
    }

    private class AuthenticationRequest
    {
        public string Scope { get; set; }
        public string GrantType { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// Maps the snake_case fields of the token response. expires_in is read as a whole number of
    /// seconds.
    /// </summary>
    private class AuthenticationResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}

/// <summary>
/// Type becomes the Authorization header scheme and Value its parameter when AcertpixHttpService
/// builds requests.
/// </summary>
public record TokenInfo(string Type, string Value, DateTimeOffset ExpiresOn);
