/*
 * Holds what is needed to reach the authorization and identity servers, and caches one
 * client-credentials access token shared by every caller. The constructor turns the option strings
 * into URIs, credentials and a culture once. GetClientAccessTokenAsync checks and refreshes the
 * cached token behind a one-slot semaphore, so concurrent callers wait for a single token request
 * and then reuse its result.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// Grant.Id subscription built from GrantIdOptions: server locations, client credentials and the
    /// cached client-credentials access token.
    /// </summary>
    public class GrantIdSubscription : IGrantIdSubscription
    {
        /// <summary>
        /// One permit, so only one caller at a time reads or replaces accessToken and
        /// accessTokenExpiration.
        /// </summary>
        private readonly SemaphoreSlim tokenLock = new SemaphoreSlim(1, 1);
        private string accessToken;
        private DateTimeOffset accessTokenExpiration;

        public Uri AuthServerUri { get; }

        public Uri IdentityServiceUri { get; }

        public ApplicationCredentials ResourceOwnerPasswordCredentials { get; }

        public bool HasClientCredentials => !string.IsNullOrEmpty(ResourceOwnerPasswordCredentials?.ClientId) && !string.IsNullOrEmpty(ResourceOwnerPasswordCredentials?.ClientSecret);

        public CultureInfo Culture { get; }

        public GrantIdSubscription(GrantIdOptions options)
        {
            AuthServerUri = string.IsNullOrEmpty(options.AuthServerUri) ? null : new Uri(options.AuthServerUri);
            // With no identity service URI set, the authorization server URI is reused; if both
            // are empty, both properties stay null.
            IdentityServiceUri = string.IsNullOrEmpty(options.IdentityServiceUri) ? AuthServerUri : new Uri(options.IdentityServiceUri);
            ResourceOwnerPasswordCredentials = new ApplicationCredentials { ClientId = options.ResourceOwnerPasswordAppId, ClientSecret = options.ResourceOwnerPasswordAppSecret };
            // An empty culture name gives the invariant culture; a name CultureInfo does not know
            // throws here, at construction.
            Culture = string.IsNullOrEmpty(options.Culture) ? CultureInfo.InvariantCulture : new CultureInfo(options.Culture);
        }

        /// <summary>
        /// Client-credentials token from the authorization server's token endpoint, cached until a
        /// minute before it expires. Null without client credentials or when the server refuses.
        /// </summary>
        public async Task<string> GetClientAccessTokenAsync()
        {
            if (!HasClientCredentials)
            {
                return null;
            }
            await tokenLock.WaitAsync();
            try
            {
                // Refreshes when there is no token yet or the cached one has reached its early
                // expiry; otherwise the cached token is returned without a request.
                if (accessToken == null || DateTimeOffset.UtcNow >= accessTokenExpiration)
                {
                    var response = await GrantIdHttpClient.RequestTokenAsync(this, new Dictionary<string, string> { ["grant_type"] = "client_credentials" });
                    if (response.IsSuccessStatusCode)
                    {
                        var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                        accessToken = (string)json["access_token"];
                        // Expiry is set 60 seconds early: expires_in 3600 caches the token for
                        // 3540 seconds. A missing expires_in gives 0 - 60, a time already past, so
                        // the next call fetches again.
                        accessTokenExpiration = DateTimeOffset.UtcNow.AddSeconds(((int?)json["expires_in"] ?? 0) - 60);
                    }
                    else
                    {
                        // A refused request clears the cache, so this call returns null and the
                        // next one retries.
                        accessToken = null;
                    }
                }
                return accessToken;
            }
            finally
            {
                // Released in finally so that a failed request or JSON parse does not leave later
                // callers waiting forever.
                tokenLock.Release();
            }
        }
    }
}
