/*
 * Holds the string constants for OAuth scopes, endpoint routes, a request parameter name, document
 * property names and protocol variant names, plus one numeric limit, grouped in nested static
 * classes so callers pick them by category.
 */
namespace Melsano.Pki.BrazilTrustServices
{
    internal static class Constants
    {
        internal static class Scopes
        {
            /// <summary>
            /// Each scope value is the snake_case form of the TrustServiceSessionTypes member of
            /// the same name, one for each of that enum's five members.
            /// </summary>
            public const string SingleSignature = "single_signature";
            public const string MultiSignature = "multi_signature";
            public const string SignatureSession = "signature_session";
            public const string AuthenticationSession = "authentication_session";
            public const string AdvancedElectronicSignature = "advanced_electronic_signature";
        }

        internal static class Routes
        {
            /// <summary>
            /// These are relative paths without a leading slash, and the first six all share the
            /// oauth/ prefix.
            /// </summary>
            public const string UserDiscovery = "oauth/user-discovery";
            public const string PasswordAuthorize = "oauth/pwd_authorize";
            public const string CertificateDiscovery = "oauth/certificate-discovery";
            public const string Signature = "oauth/signature";
            public const string Authorize = "oauth/authorize";
            public const string Token = "oauth/token";

            /// <summary>
            /// The last two routes have no oauth/ prefix.
            /// </summary>
            public const string GovBRSignature = "assinarRaw";
            public const string GovBRCertificate = "certificadoPublico";
        }

        internal static class ParameterNames
        {
            /// <summary>
            /// Same text as the JSON key of PasswordAuthorizeRequest.Lifetime.
            /// </summary>
            public const string Lifetime = "lifetime";
        }

        internal static class PropertyNames
        {
            /// <summary>
            /// Upper-case values, spelled like the DocumentType members CPF and CNPJ.
            /// </summary>
            public const string Cpf = "CPF";
            public const string Cnpj = "CNPJ";
        }

        internal static class ProtocolVariants
        {
            public const string VIDaaS = "VIDaaS";
            public const string BirdID = "BirdID";
            public const string SafeID = "SafeID";
            public const string Melsano = "Melsano";
            public const string GovBR = "GovBR";
        }

        public const int MaxExpectedServices = 20;
    }
}
