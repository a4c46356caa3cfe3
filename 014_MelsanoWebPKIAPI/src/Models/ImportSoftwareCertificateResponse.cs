/*
 * Adds to the import result whether a PKCS#12 file was saved.
 */
namespace Melsano.WebPki.CommonApi {
    public class ImportSoftwareCertificateResponse : ImportCertificateResponse {
        public bool Pkcs12Saved { get; set; }
    }
}
