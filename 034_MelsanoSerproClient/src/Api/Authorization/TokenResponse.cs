/*
 * Carries a token reply: access token, token type, scope and lifetime in ExpiresIn.
 */
namespace Melsano.SerproClient.Api.Authorization;

public class TokenResponse
{
	public string? Scope { get; set; }

	public string? TokenType { get; set; }

	public int ExpiresIn { get; set; }

	public string? AccessToken { get; set; }
}
