/*
 * Holds parameters for a software RSA key pair: subject, key size and non-exportable flag.
 */
namespace Melsano.WebPki.CommonApi {
    public class GenerateSoftwareRsaKeyPairRequest {
        public string SubjectName { get; set; }
        public int KeySize { get; set; }

        public bool NonExportableKey { get; set; }
    }
}
