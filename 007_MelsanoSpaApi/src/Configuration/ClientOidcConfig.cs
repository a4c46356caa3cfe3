/*
 * OpenID Connect settings: authority, client and API identifiers, validation switches, optional
 * inline JWKS keys, scopes, claim names, redirect URIs and culture. Enabled, RequireHttps and
 * SessionCheckEnabled default to true. SkipIssuerCheck and StrictDiscoveryDocumentValidation take
 * the bool default of false, so a config that omits them leaves the issuer check on and strict
 * discovery validation off.
 */
using System.Collections.Generic;

namespace Melsano.Spa.Api.Configuration
{
    public class ClientOidcConfig
    {
        public bool Enabled { get; set; } = true;
        public string Authority { get; set; }
        public string ClientId { get; set; }
        public string ApiName { get; set; }
        public string AudienceParamName { get; set; }
        public bool RequireHttps { get; set; } = true;
        public bool SkipIssuerCheck { get; set; }
        public bool StrictDiscoveryDocumentValidation { get; set; }
        public bool SessionCheckEnabled { get; set; } = true;
        public List<JwkModel> Jwks { get; set; }
        public string CustomScopes { get; set; }
        public string NameClaim { get; set; }
        public string EmailAddressClaim { get; set; }
        public string CpfClaim { get; set; }
        public string RedirectUri { get; set; }
        public string PostLogoutRedirectUri { get; set; }
        public string Culture { get; set; }
    }
}
