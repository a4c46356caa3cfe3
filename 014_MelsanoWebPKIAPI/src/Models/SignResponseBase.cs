/*
 * Holds the shared signing result: signature info, a validity flag and the signer certificate's
 * validation results.
 */
using Melsano.Pki;

namespace Melsano.WebPKI.API.Models {
    public class SignResponseBase {
        public SignatureInfo SignatureInfo { get; set; }

        public bool IsValid { get; set; }

        public ValidationResultsModel SigningCertificateValidationResults { get; set; }
    }
}
