/*
 * Tells whether the OIDC configuration reads the CPF from the standard preferred_username claim.
 */
namespace Melsano.Spa.Engine.Configuration;

public static class OidcConfigExtensions
{
    private const string PreferredUsernameClaim = "preferred_username";

    public static bool IsUsernameCpf(this OidcConfig oidcConfig)
    {
        return oidcConfig.CpfClaim == PreferredUsernameClaim;
    }
}
