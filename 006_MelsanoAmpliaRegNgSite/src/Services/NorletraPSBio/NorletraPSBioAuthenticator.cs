/*
 * Supplies a bearer token for the Norletra PSBio service, reusing a cached token while it is still
 * valid and fetching a new one otherwise. GetTokenAsync checks the cache without locking. When the
 * cached token is missing or near expiry, renewBearerTokenAsync lets only one caller renew at a
 * time. That caller posts a client-credentials request with Basic authentication and reads the
 * snake_case JSON response. The expiry time is computed locally from the configured
 * TokenExpiration, not from anything in the response.
 */
using System.Net.Http;
using System.Text;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;

public class NorletraPSBioAuthenticator : INorletraPSBioAuthenticator
{
    /// <summary>
    /// Maps snake_case JSON property names and skips null values; used here to deserialize the
    /// authentication response.
    /// </summary>
    public static readonly JsonSerializerSettings SnakeSerializerSettings = new()
    {
        DateFormatString = "yyyy-MM-dd",
        NullValueHandling = NullValueHandling.Ignore,
        ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
        Formatting = Formatting.Indented,
    };

    private readonly IHttpClientFactory httpClientFactory;
    private readonly IOptions<NorletraPSBioConfig> norletraPSBioConfig;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<OrderConfig> orderConfig;
    private readonly ILogger<NorletraPSBioAuthenticator> logger;

    /// <summary>
    /// Cached token shared by all callers; it is read without the lock and only replaced as a whole
    /// inside the semaphore.
    /// </summary>
    private BearerToken? bearerToken;

    /// <summary>
    /// Allows one renewal at a time, so concurrent callers do not each request a token.
    /// </summary>
    private readonly SemaphoreSlim bearerTokenSemaphore = new(1, 1);

    public NorletraPSBioAuthenticator(IHttpClientFactory httpClientFactory, IOptions<NorletraPSBioConfig> norletraPSBioConfig,
        IOptions<GeneralConfig> generalConfig, IOptions<OrderConfig> orderConfig,
        ILogger<NorletraPSBioAuthenticator> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.norletraPSBioConfig = norletraPSBioConfig;
        this.generalConfig = generalConfig;
        this.orderConfig = orderConfig;
        this.logger = logger;
    }

    public async Task<string> GetTokenAsync()
    {
        if (tryGetValidToken(out var token))
        {
            return token;
        }

        return await renewBearerTokenAsync();
    }

    private bool tryGetValidToken(out string token)
    {
        // Copies the field so the check and the returned token come from the same instance, even
        // if another thread replaces the field in between.
        var localToken = bearerToken;
        // Treats the token as expired early: with ExpiresOn at 12:00 and TokenRenewAdvance of 5
        // minutes, it is reused only until 11:55.
        if (localToken != null && DateTimeOffset.Now < localToken.ExpiresOn - norletraPSBioConfig.Value.TokenRenewAdvance)
        {
            token = localToken.Token;
            return true;
        }

        token = null!;
        return false;
    }

    private async Task<string> renewBearerTokenAsync()
    {
        await bearerTokenSemaphore.WaitAsync();
        try
        {
            // Double-check if renewal is still needed after acquiring the semaphore
            if (tryGetValidToken(out var token))
            {
                return token;
            }

            var response = await getClientAuthenticationAsync();
            var expiration = norletraPSBioConfig.Value.TokenExpiration;
            // Starts the expiry clock after the response arrives, so the local expiry falls
            // slightly after the server's.
            bearerToken = new BearerToken(response.AccessToken, DateTimeOffset.Now + expiration);
            logger.LogInformation("Acquired new token");
            return bearerToken.Token;
        }
        finally
        {
            // Releasing in finally keeps a failed request from blocking every later renewal.
            bearerTokenSemaphore.Release();
        }
    }

    private async Task<ClientAuthenticationResponse> getClientAuthenticationAsync()
    {
        // The disabled check comes first, so a disabled feature raises ApiException even when the
        // service is also unconfigured.
        if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.PSBio)
        {
            throw new ApiException(ErrorCodes.NorletraPSBioIsDisabled, "Norletra PSBio is disabled", null, null);
        }

        if (!norletraPSBioConfig.Value.IsConfigured())
        {
            throw new Exception("Norletra PSBio is not configured");
        }

        var request = new HttpRequestMessage(HttpMethod.Post,
            new Uri(norletraPSBioConfig.Value.GetEndpointUri(), "api/client-authentication"));

        request.Content = new FormUrlEncodedContent([
            new KeyValuePair<string, string>("grant_type", "client_credentials"),
        ]);

        var credentials = Convert.ToBase64String(
            Encoding.UTF8.GetBytes(norletraPSBioConfig.Value.Username + ":" + norletraPSBioConfig.Value.Password));
        request.Headers.Add("Authorization", "Basic " + credentials);

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            logger.LogDebug("Norletra PSBio authentication request sent with credentials {Username}:***",
                norletraPSBioConfig.Value.Username);
        }

        // The client is named after this class's full type name, so it uses whatever configuration
        // is registered under that name.
        var httpClient = httpClientFactory.CreateClient(GetType().FullName!);
        var response = await httpClient.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();

        if (generalConfig.Value.EnableSensitiveDataLogging)
        {
            // Logged before the status check, so bodies of failed responses are captured too.
            logger.LogDebug("Norletra PSBio authentication response:\n{Body}", body);
        }

        // Throws for non-success status codes, so deserialization only runs on successful
        // responses.
        response.EnsureSuccessStatusCode();

        return JsonConvert.DeserializeObject<ClientAuthenticationResponse>(body, SnakeSerializerSettings)!;
    }
}
