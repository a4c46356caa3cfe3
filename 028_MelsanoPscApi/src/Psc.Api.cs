using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Melsano.Spa.Api;

namespace Melsano.Psc.Api {
    /// <summary>
    /// Numbering is implicit, so reordering members changes their integer values.
    /// </summary>
    public enum Scopes {
        [Code("authentication_session")]
        AuthenticationSession,

        [Code("single_signature")]
        SingleSignature,

        [Code("multi_signature")]
        MultiSignature,

        [Code("signature_session")]
        SignatureSession,

        // The site's names for the same scopes (same value and code as the member above each).
        [Code("authentication_session")]
        Certificates = AuthenticationSession,

        [Code("single_signature")]
        SignSingleHash = SingleSignature,

        [Code("multi_signature")]
        SignMultipleHash = MultiSignature,

        [Code("signature_session")]
        SignManyDocuments = SignatureSession
    }

    public enum SignatureFormats {
        [Code("RAW")]
        Raw,

        [Code("CMS")]
        CMS,

        // The site's names for the CMS (PKCS#7) format.
        [Code("CMS")]
        Cms = CMS,

        [Code("CMS")]
        Pkcs7 = CMS
    }

    /// <summary>
    /// Values start at 1, so default 0 names no secret type.
    /// </summary>
    public enum SecretTypes {
        [Code("MOBILE_DIAG_SEED")]
        MobileDiagnosticCodeSeed = 1
    }
}
