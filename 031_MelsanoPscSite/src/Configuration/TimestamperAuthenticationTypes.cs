/*
 * Timestamper authentication choices: none, an OAuth bearer token, or basic authentication.
 */
namespace Melsano.Psc.Site.Configuration;

public enum TimestamperAuthenticationTypes {

    None,

    OAuthBearerToken,
    BasicAuthentication
}
