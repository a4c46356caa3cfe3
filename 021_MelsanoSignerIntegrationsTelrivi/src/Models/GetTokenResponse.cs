/*
 * Token response body serialized with snake_case names; all three fields must be set at
 * construction.
 */
using Newtonsoft.Json;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Models;

public sealed class GetTokenResponse
{
    [JsonProperty("access_token")] public required string AccessToken { get; init; }

    [JsonProperty("token_type")] public required string TokenType { get; init; }

    [JsonProperty("expires_in")] public required int ExpiresInSecs { get; init; }
}
