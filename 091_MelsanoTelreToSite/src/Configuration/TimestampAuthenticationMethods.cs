/*
 * Authentication options for timestamp requests, with None as 0 so an unset value means none.
 */
namespace Melsano.TelreTo.Site.Configuration;

public enum TimestampAuthenticationMethods
{
    None = 0,
    OAuthBearerToken = 1,
    BasicAuthentication = 2,
    MutualSSL = 3,
    ApiKey = 4,
    CustomAuthorizationHeader = 5,
}
