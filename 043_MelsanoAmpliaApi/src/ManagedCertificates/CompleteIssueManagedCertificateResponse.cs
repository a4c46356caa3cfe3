using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Exactly one of Certificate or PendingSignature is expected to be filled.
    /// </summary>
    public class CompleteIssueManagedCertificateResponse
    {
        /// <summary>
        /// Contains the managed certificate if it was issued (i.e. requires no signature),
        /// otherwise contains relevant signature information under "PendingSignature".
        /// </summary>
        public ManagedCertificateModel Certificate { get; set; }

        /// <summary>
        /// Whenever a legal agreement is about to be signed by the user under the requirement of
        /// a certificate being issued, this contains the raw SignedAttributes
        /// the user must sign. When the user <b>fully</b> accepts the agreement and wishes to continue
        /// the ceremony, the client application must send a signature to the path CompleteIssueManagedCertificateSignAgreement,
        /// using the raw SignedAttributes in hashed format along with the certificate key pair.
        /// </summary>
        public PendingSignatureModel PendingSignature { get; set; }
    }
}
