/*
 * OpenID Connect client options, nested as ClientConfig.Oidc. They cover the authority, client and
 * API names, an audience parameter name, and flags for issuer checking and strict discovery
 * validation. They also hold inline signing keys and the scope and claim names used for CPF and
 * email.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Configuration
{
    public class ClientOidcConfig
    {
        public string Authority { get; set; }

        public string ClientId { get; set; }

        public string ApiName { get; set; }

        public string AudienceParamName { get; set; }

        public bool SkipIssuerCheck { get; set; }
        
        public bool StrictDiscoveryDocumentValidation { get; set; }

        public List<JwkModel> Jwks { get; set; }

        public string CpfScope { get; set; }

        public string CpfClaim { get; set; }

        public string EmailAddressClaim { get; set; }
    }
}
