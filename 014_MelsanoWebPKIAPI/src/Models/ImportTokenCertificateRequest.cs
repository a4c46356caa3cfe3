/*
 * Targets a token by serial number for a certificate import, with a list of PKCS#11 modules and a
 * certificate label.
 */
using System.Collections.Generic;


namespace Melsano.WebPki.CommonApi {
    public class ImportTokenCertificateRequest : ImportCertificateRequestBase {
        public List<string> Pkcs11Modules { get; set; }
        public string TokenSerialNumber { get; set; }
        public string CertificateLabel { get; set; }
    }
}
