/*
 * Obtains and caches a client-credentials bearer token for the API. GetTokenAsync first reads the
 * cache without locking. Only when the token is missing or near expiry does it call
 * renewBearerTokenAsync, which serializes renewals through a one-slot semaphore and re-checks the
 * cache before posting to the token endpoint. The cached BearerToken is swapped as a whole object,
 * so lock-free readers see either the old token or the new one.
 */
using Melsano.SerproClient.Api.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.SerproClient
{
    public class SerproAuthenticator : ISerproAuthenticator
    {
        /// <summary>
        /// One slot lets only one renewal run at a time; concurrent callers wait here instead of
        /// each requesting a token.
        /// </summary>
        private readonly SemaphoreSlim bearerTokenSemaphore = new SemaphoreSlim(1, 1);
        private readonly IHttpClientFactory httpClientFactory;
        private readonly IOptions<SerproOptions> options;
        private readonly ILogger<SerproAuthenticator> logger;
        /// <summary>
        /// Written only inside the semaphore, but read without it by tryGetValidToken.
        /// </summary>
        private BearerToken bearerToken;

        public SerproAuthenticator(IHttpClientFactory httpClientFactory, IOptions<SerproOptions> options, ILogger<SerproAuthenticator> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.options = options;
            this.logger = logger;
        }

        /// <summary>
        /// The fast path returns without touching the semaphore; most calls end here once a token
        /// is cached.
        /// </summary>
        public async Task<string> GetTokenAsync()
        {
            if (tryGetValidToken(out string validToken))
                return validToken;
            return await renewBearerTokenAsync();
        }

        /// <summary>
        /// Copies the field to a local first, so the null check and the expiry check both use the
        /// same instance even if renewal replaces it meanwhile.
        /// </summary>
        private bool tryGetValidToken(out string token)
        {
            // Safe read, because the property is immutable
            BearerToken currentToken = bearerToken;

            // A token counts as valid only until its expiry minus TokenRenewAdvance. With the
            // default 5 minutes, a token expiring at 10:00 is treated as expired from 09:55, which
            // leaves time to renew before requests fail.
            if (currentToken != null && DateTimeOffset.Now < currentToken.ExpiresOn - options.Value.TokenRenewAdvance)
            {
                token = currentToken.Token;
                return true;
            }

            token = null;
            return false;
        }

        private async Task<string> renewBearerTokenAsync()
        {
            await bearerTokenSemaphore.WaitAsync();
            try
            {
                // Double check: another caller may have renewed the token while this one waited,
                // so this avoids a second token request.
                if (tryGetValidToken(out string validToken))
                    return validToken;

                // The token route is resolved against Endpoint and the grant type is sent as a
                // form field.
                var httpRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(options.Value.GetEndpointUri(), "token"))
                {
                    Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[] {
                        new KeyValuePair<string, string>("grant_type", "client_credentials"),
                    })
                };
                // HTTP Basic credentials: the UTF-8 bytes of key, colon and secret,
                // Base64-encoded.
                var credentialsHeaderValue = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(options.Value.ConsumerKey + ":" + options.Value.ConsumerSecret));
                httpRequest.Headers.Add("Authorization", "Basic " + credentialsHeaderValue);
                if (options.Value.EnableSensitiveDataLogging)
                    logger.LogDebug("Serpro renew bearer token request sent with consumer key {ConsumerKey}",
                        options.Value.ConsumerKey);

                // A named client keyed by this type's full name; it is not the typed client
                // SerproService uses.
                var httpResponse = await httpClientFactory.CreateClient(GetType().FullName).SendAsync(httpRequest);

                // The body is read here for logging and read again inside
                // CheckAndDecodeResponseAsync.
                var bodyString = await httpResponse.Content.ReadAsStringAsync();
                if (options.Value.EnableSensitiveDataLogging)
                    logger.LogDebug($"Serpro renew bearer token response:\n{{Body}}", bodyString);

                // Throws SerproException on a non-success status before anything is stored, so the
                // previous token stays cached and finally still releases the semaphore.
                var tokenResponse = await SerproUtil.CheckAndDecodeResponseAsync<TokenResponse>(httpResponse, SerializerSettingTypes.Snake);
                // Expiry is measured from local time after the response arrives; for example,
                // ExpiresIn 3600 gives now plus one hour, which the check above treats as valid
                // for 55 minutes.
                bearerToken = new BearerToken(tokenResponse.AccessToken, DateTimeOffset.Now + TimeSpan.FromSeconds(tokenResponse.ExpiresIn));
                logger.LogInformation("Acquired new token expiring in {ExpiresIn} seconds", tokenResponse.ExpiresIn);

                return bearerToken.Token;
            }
            finally
            {
                // Releasing in finally keeps a failed renewal from blocking every later caller
                // forever.
                bearerTokenSemaphore.Release();
            }
        }
    }
}
