/*
 * Authentication choices, with None as 0 so the default value means no authentication.
 */
namespace Melsano.TelreTo.Api
{
	public enum AuthenticationMethods
	{
		None = 0,
		MutualSSL = 1,
		Basic = 2,
		OAuthBearerToken = 3
	}
}
