/*
 * Defines the JSON body of a password-grant token request. The client id and secret come from an
 * abstract base that UserDiscoveryRequest also uses, and the derived class adds the grant type,
 * scope, username, password and an optional lifetime.
 */
using Newtonsoft.Json;

namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal abstract class ClientAuthenticatedRequest
    {
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }
    }

    internal class PasswordAuthorizeRequest : ClientAuthenticatedRequest
    {
        [JsonProperty("grant_type")]
        public string GrantType { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// Nullable, so when no lifetime is set Newtonsoft still writes the key with a null value
        /// unless the serializer is told to skip nulls.
        /// </summary>
        [JsonProperty("lifetime")]
        public int? Lifetime { get; set; }
    }
}
