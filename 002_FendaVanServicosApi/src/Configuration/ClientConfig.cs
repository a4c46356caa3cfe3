/*
 * Plain settings objects in three classes. ClientConfig holds subscription, size-limit, email,
 * explorer and parent-integration values, and nests a ClientOidcConfig. ClientOidcConfig in turn
 * carries a list of JwkModel keys. No logic runs here: every member is an auto-property, so
 * anything not set keeps its default (null strings and lists, zero ints, false bools).
 */
namespace FendaVan.Servicos.Api.Configuration
{
    public class ClientConfig
    {
        public ClientOidcConfig Oidc { get; set; }
        public string SubscriptionHeader { get; set; }
        /// <summary>
        /// SubscriptionRoot and SubscriptionNoFilter are plain Guids, not nullable, so a missing
        /// setting reads as Guid.Empty rather than null.
        /// </summary>
        public global::System.Guid SubscriptionRoot { get; set; }
        public global::System.Guid SubscriptionNoFilter { get; set; }
        public string WebPkiLicense { get; set; }
        public int MaxShowingSubscriptions { get; set; }
        public int MaxFileSize { get; set; }
        public bool EmailEnabled { get; set; }
        public int EmailAttachmentMaxSize { get; set; }
        public string NotarchainExplorerUrl { get; set; }
        public CyvoNex.Cadastro.Api.Services.ServicesConfigurationModel Services { get; set; }
        public bool HasParentIntegration { get; set; }
        public string ParentName { get; set; }
        public string ParentUrl { get; set; }
    }

    public class ClientOidcConfig
    {
        public string Authority { get; set; }
        public string ClientId { get; set; }
        /// <summary>
        /// The notary client ID to be used
        /// </summary>
        public string NotaryClientId { get; set; }
        public string ApiName { get; set; }
        public string AudienceParamName { get; set; }
        public bool SkipIssuerCheck { get; set; }
        public bool StrictDiscoveryDocumentValidation { get; set; }
        /// <summary>
        /// Jwks stays null, not an empty list, when no keys are configured.
        /// </summary>
        public global::System.Collections.Generic.List<JwkModel> Jwks { get; set; }
        public string CpfScope { get; set; }
        public string CpfClaim { get; set; }
        public string EmailAddressClaim { get; set; }
    }

    /// <summary>
    /// Mirrors the JSON Web Key members of the same names; N and E are the RSA modulus and
    /// exponent.
    /// </summary>
    public class JwkModel
    {
        public string Kty { get; set; }
        public string Use { get; set; }
        public string Kid { get; set; }
        public string X5t { get; set; }
        public string N { get; set; }
        public string E { get; set; }
        /// <summary>
        /// X5c holds the key's X.509 certificate chain as strings, one entry per certificate.
        /// </summary>
        public global::System.Collections.Generic.IList<string> X5c { get; set; }
    }
}
