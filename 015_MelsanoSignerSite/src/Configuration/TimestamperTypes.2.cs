/*
 * Three timestamper types; BearerToken is 0 and therefore the default.
 */
namespace Melsano.Signer.Site.Configuration
{
    public enum TimestamperTypes
    {
        BearerToken,
        BasicAuthentication,
        BasicAuthenticationV2
    }
}
