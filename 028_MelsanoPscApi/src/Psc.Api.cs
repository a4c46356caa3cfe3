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
        SignatureSession
    }

    public enum SignatureFormats {
        [Code("RAW")]
        Raw,

        [Code("CMS")]
        CMS
    }

    /// <summary>
    /// Values start at 1, so default 0 names no secret type.
    /// </summary>
    public enum SecretTypes {
        [Code("MOBILE_DIAG_SEED")]
        MobileDiagnosticCodeSeed = 1
    }
}
