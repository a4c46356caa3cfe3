/*
 * Adds OIDC checks for whether the CPF claim is the preferred_username claim and whether the
 * scope's default identifier type requires a value.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Domain;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Configuration;

public static class OidcConfigExtensions
{
 
    public static bool IsUsernameCpf(this OidcConfig oidcConfig)
    {
        // The match ignores case, so "Preferred_Username" also counts.
        return oidcConfig.CpfClaim.Equals("preferred_username", StringComparison.InvariantCultureIgnoreCase);
    }
    public static bool IsCountryIdentifierRequired(this OidcConfig oidcConfig, IdentifierScopeConfig identifierScopeConfig)
    {
        var defaultType = identifierScopeConfig.GetDefaultIdentifierType();
        var mode = identifierScopeConfig.GetModeForType(defaultType);
        return !mode.IsNullable();
    }
}
