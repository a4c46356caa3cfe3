/*
 * Adds to the import result which PKCS#11 module was used.
 */
using Melsano.Pki;


namespace Melsano.WebPki.CommonApi {
    public class ImportTokenCertificateResponse : ImportCertificateResponse {
        public string Pkcs11ModuleUsed { get; set; }
    }
}
