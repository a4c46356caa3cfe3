/*
 * Maps the JSON token answer's snake_case fields through Newtonsoft attributes; ExpiresIn stays
 * zero when the field is absent.
 */
using Newtonsoft.Json;

namespace Melsano.GerenciaNet.Api.Authorization;

/// <summary>
/// Answer of oauth/token (client credentials).
/// </summary>
public class TokenResponse
{
	[JsonProperty("access_token")]
	public string AccessToken { get; set; } = null!;

	[JsonProperty("token_type")]
	public string? TokenType { get; set; }

	[JsonProperty("expires_in")]
	public int ExpiresIn { get; set; }
}
