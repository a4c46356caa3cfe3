/*
 * Carries whether signing was authorized, the don't-ask-again flag and a certificate model.
 */
namespace Melsano.WebPki.CommonApi {
    public class AuthorizeSignaturesResponse {
        public bool Authorized { get; set; }
        public bool DontAskAgain { get; set; }
        public CertificateModel Certificate { get; set; }
    }
}
