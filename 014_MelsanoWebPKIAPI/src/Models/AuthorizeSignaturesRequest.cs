/*
 * Asks to authorize SignatureCount signatures with one certificate, identified by its thumbprint
 * bytes.
 */
namespace Melsano.WebPki.CommonApi {
    public class AuthorizeSignaturesRequest {
        public byte[] CertificateThumbprint { get; set; }
        public int SignatureCount { get; set; }
        public bool? EnableDontAskAgain { get; set; }
    }
}
