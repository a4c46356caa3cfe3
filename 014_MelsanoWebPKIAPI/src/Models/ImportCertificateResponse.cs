/*
 * Serves as the base import result, holding whether the certificate was imported.
 */
namespace Melsano.WebPki.CommonApi {
    public class ImportCertificateResponse {
        public bool Imported { get; set; }
    }
}
