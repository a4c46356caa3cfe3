/*
 * Holds the TELRIVIK server URL, API key, client id, client secret and access-token lifetime. The
 * two getters return the fields they guard as non-null pairs, and they throw
 * InvalidOperationException when either field in a pair is null or empty.
 */
namespace Melsano.Signer.Integrations.Telrivik.Configuration
{
    public class TelrivikLocalProxyConfiguration
    {
        public string? TelrivikServerBaseUrl { get; set; }
        public string? TelrivikServerApiKey { get; set; }
        public string? TelrivikServerClientSecret { get; set; }
        public string? TelrivikServerClientId { get; set; }
        /// <summary>
        /// Lifetime of issued access tokens in seconds, 60 unless it is set.
        /// </summary>
        public double AccessTokenExpirationSeconds { get; set; } = 60.0;


        /// <summary>
        /// Retrieves the server configuration for TELRIVIK.
        /// </summary>
        /// <returns>The BaseUri and ApiKey</returns>
        public (string TelrivikServerBaseUrl, string TelrivikServerApiKey) GetServerConfiguration()
        {
            // An empty string fails here just as null does, so a blank URL or key is rejected
            // before any server call.
            if (string.IsNullOrEmpty(TelrivikServerBaseUrl) || string.IsNullOrEmpty(TelrivikServerApiKey))
            {
                throw new InvalidOperationException("TELRIVIK Server configuration is incomplete.");
            }
            return (TelrivikServerBaseUrl, TelrivikServerApiKey);
        }
        
        /// <summary>
        /// Retrieves the authentication configuration for TELRIVIK.
        /// </summary>
        /// <returns> The ClientID and ClientSecret</returns>
        public (string TelrivikServerClientId, string TelrivikServerClientSecret) GetAuthConfiguration()
        {
            // Both the secret and the id must be non-empty, or an exception is thrown and no
            // partial pair is returned.
            if (string.IsNullOrEmpty(TelrivikServerClientSecret) || string.IsNullOrEmpty(TelrivikServerClientId))
            {
                throw new InvalidOperationException("TELRIVIK Server authentication configuration is incomplete.");
            }
            return (TelrivikServerClientId, TelrivikServerClientSecret);
        }
    }
}
