/*
 * Obtains OAuth access tokens with the client credentials grant and caches them in memory. The
 * manager hands out one shared provider per token endpoint and consumer key, so all callers of
 * that pair reuse one token. GetAccessToken returns the cached token while it is far enough from
 * expiry. Otherwise it posts a token request through sendAuthRequestAsync, stores the new token
 * and its expiry, and resizes the refresh window to a fifth of the token's lifetime. A flag lets
 * concurrent callers keep using a still-valid token while one of them refreshes.
 */
namespace Melsano.TelreTo.Site.Classes
{
    using System.Net.Http.Formatting;

    public static class OAuthTokenProviderManager
    {
        private static System.Collections.Concurrent.ConcurrentDictionary<string, OAuthTokenProvider> cache = new System.Collections.Concurrent.ConcurrentDictionary<string, OAuthTokenProvider>();

        public static OAuthTokenProvider GetProvider(System.Uri tokenEndpoint, string consumerKey, string consumerSecret)
        {
            // The secret is not part of the key, so later calls for the same endpoint and consumer
            // key get the first provider whatever secret they pass.
            string key = tokenEndpoint.AbsoluteUri + ":" + consumerKey;
            // Under contention GetOrAdd may run the factory more than once, but only one provider
            // is stored and returned to all callers.
            return cache.GetOrAdd(key, (k) => new OAuthTokenProvider(tokenEndpoint, consumerKey, consumerSecret));
        }
    }

    public class OAuthTokenProvider
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly System.Uri endpointUri;
        /// <summary>
        /// Starts at 10 minutes and is replaced after each successful request by 20% of the
        /// returned lifetime.
        /// </summary>
        private System.TimeSpan tokenRefreshThreshold { get; set; } = System.TimeSpan.FromMinutes(10);

        private string accessToken;               // Current access token
        private System.DateTimeOffset accessTokenExpiration; // When the current access token expires (t.ex, what the server told us)
        private bool refreshingAccessToken;       // Whether we are refreshing or not

        private readonly string consumerKey;
        private readonly string consumerSecret;

        public OAuthTokenProvider(System.Uri endpointUri, string consumerKey, string consumerSecret)
        {
            this.endpointUri = endpointUri;
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            logger.Info("Instantiated provider for URI: " + endpointUri.AbsoluteUri);
        }

        private bool shouldRefreshToken()
        {
            // True when there is no token yet or when the time left before expiry is at or below
            // the threshold; an expired token gives a negative span and also counts.
            return (this.accessToken == null || this.accessTokenExpiration - System.DateTimeOffset.Now <= tokenRefreshThreshold);
        }

        private bool isTokenUsable()
        {
            return (this.accessToken != null && this.accessTokenExpiration > System.DateTimeOffset.Now);
        }

        private object locker = new object();

        public string GetAccessToken()
        {
            if (!shouldRefreshToken())
            {
                logger.Debug("Returning current accessToken");
                return this.accessToken;
            }

            // Kept so the check inside try can tell whether another caller replaced the token
            // since this call began.
            string accessTokenCopy = this.accessToken;

            // If already refreshing, return current not-yet-expired token
            if (this.refreshingAccessToken && this.isTokenUsable())
            {
                logger.Debug("Refreshing already going on, returning current valid accessToken");
                return this.accessToken;
            }

            // Fetch new token
            try
            {
                // If the token changed meanwhile and is no longer due for refresh, another
                // caller's result is reused instead of sending a second request.
                if (accessTokenCopy != this.accessToken && !shouldRefreshToken())
                {
                    logger.Debug("Returning accessToken refreshed by other caller");
                    return this.accessToken;
                }

                this.refreshingAccessToken = true;

                logger.Info("Requesting new accessToken");
                // The async request runs on the thread pool while this thread blocks for its
                // result, so its continuations need not return to the caller's synchronization
                // context.
                SerproAuthResponse authResponse = System.Threading.Tasks.Task.Run(() => this.sendAuthRequestAsync()).GetAwaiter().GetResult();

                if (!string.IsNullOrEmpty(authResponse.AccessToken)) // Updates only if no errors
                {
                    logger.Info($"Updating current accessToken (expires in {authResponse.ExpiresInSeconds}s)");
                    this.accessToken = authResponse.AccessToken;
                    // Example: expires_in 3600 gives an expiry one hour away and a 720-second
                    // threshold, so refreshing starts 48 minutes later.
                    this.accessTokenExpiration = System.DateTimeOffset.Now.AddSeconds(authResponse.ExpiresInSeconds);
                    this.tokenRefreshThreshold = System.TimeSpan.FromSeconds(authResponse.ExpiresInSeconds * 0.2);
                }

                // An empty token leaves the old values in place, so the call still succeeds if the
                // previous token has not expired. A missing expires_in deserializes to 0, which
                // makes the expiry now, so the token is unusable and this throws.
                if (!this.isTokenUsable())
                {
                    throw new System.Exception("Could not aquire a valid access_token");
                }

                return this.accessToken;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Error while requesting accessToken");
                throw;
            }
            finally
            {
                // Cleared on success and failure alike, so a failed request does not keep other
                // callers on the old token.
                this.refreshingAccessToken = false;
            }
        }

        private async System.Threading.Tasks.Task<SerproAuthResponse> sendAuthRequestAsync()
        {
            try
            {
                System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

                // The credentials are the UTF-8 bytes of consumer key, colon and secret,
                // Base64-encoded by getBasicAuthEncoded.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", this.getBasicAuthEncoded());
                string contentType = "application/x-www-form-urlencoded";

                // Body
                byte[] bodyContent = System.Text.Encoding.UTF8.GetBytes("grant_type=client_credentials");

                logger.Debug("Sending token request");

                System.Net.Http.HttpResponseMessage responseMessage;
                using (System.Net.Http.ByteArrayContent content = new System.Net.Http.ByteArrayContent(bodyContent))
                {
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                    responseMessage = await client.PostAsync(this.endpointUri, content);
                }
                responseMessage.EnsureSuccessStatusCode();

                // A non-success status has already thrown above; ReadAsAsync uses the JSON
                // formatter, which honors the JsonProperty names below such as expires_in and
                // access_token.
                var authResponse = await responseMessage.Content.ReadAsAsync<SerproAuthResponse>();
                if (authResponse == null)
                {
                    throw new System.Exception("Error while parsing response, authResponse is null.");
                }

                return authResponse;
            }
            catch (System.Exception ex)
            {
                logger.Error(ex, "Error while sending token request");
                throw;
            }
        }

        private string getBasicAuthEncoded()
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{this.consumerKey}:{this.consumerSecret}"));
        }

        internal class SerproAuthResponse
        {
            [Newtonsoft.Json.JsonProperty("scope")]
            public string Scope { get; set; }

            [Newtonsoft.Json.JsonProperty("token_type")]
            public string TokenType { get; set; }

            [Newtonsoft.Json.JsonProperty("expires_in")]
            public int ExpiresInSeconds { get; set; }

            [Newtonsoft.Json.JsonProperty("access_token")]
            public string AccessToken { get; set; }
        }
    }
}
