/*
 * Three timestamper authentication types, numbered BearerToken 0, BasicAuthentication 1 and
 * BasicAuthenticationV2 2.
 */
namespace Melsano.Signer.Site.Configuration;

public enum TimestamperTypes
{
    BearerToken,
    BasicAuthentication,
    BasicAuthenticationV2
}
