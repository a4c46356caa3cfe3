/*
 * Adds password policy flags, a minimum password length and a save-PKCS#12 flag to the base import
 * request.
 */
using Melsano.Pki;


namespace Melsano.WebPki.CommonApi {
    public class ImportCertificateRequest : ImportCertificateRequestBase {

        public PasswordPolicies PasswordPolicies { get; set; }

        public int PasswordMinLength { get; set; }

        public bool SavePkcs12 { get; set; }
    }
}
