/*
 * A plain settings class with no logic of its own. When a key is absent, only the defaults below
 * apply: Enabled, RequireHttps and SessionCheckEnabled are true, and NameClaim is "name". Every
 * other flag is false and every other string is null.
 */
namespace Melsano.Spa.Engine.Configuration;

/// <summary>
/// Settings of the "Oidc" section.
/// </summary>
public class OidcConfig
{
    public bool Enabled { get; set; } = true;
    public string? Authority { get; set; }
    public string? AuthorityBackchannelUrl { get; set; }
    public string? ApiName { get; set; }
    public string? ApiSecret { get; set; }
    public string? ClientAppId { get; set; }
    public string? AudienceParamName { get; set; }
    public bool RequireHttps { get; set; } = true;
    public bool SkipIssuerCheck { get; set; }
    public bool StrictDiscoveryDocumentValidation { get; set; }
    public string? CustomScopes { get; set; }
    public string? NameClaim { get; set; } = "name";
    public string? EmailAddressClaim { get; set; }
    public string? CpfClaim { get; set; }
    public bool IsUsernameCpf { get; set; }
    public string? RedirectUri { get; set; }
    public string? PostLogoutRedirectUri { get; set; }
    public bool SessionCheckEnabled { get; set; } = true;
    public string? Culture { get; set; }
    public bool LoadJwks { get; set; }

    /// <summary>Local mock JWT sign-in; off unless set.</summary>
    public bool EnableMockAuthentication { get; set; }
    public string? MockSigningTokenKey { get; set; }
}
