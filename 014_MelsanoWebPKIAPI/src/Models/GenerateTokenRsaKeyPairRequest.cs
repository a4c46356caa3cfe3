/*
 * Requests an RSA key pair on the token with TokenSerialNumber, listing PKCS#11 modules plus
 * subject, key size and label.
 */
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class GenerateTokenRsaKeyPairRequest {
        public List<string> Pkcs11Modules { get; set; }
        public string SubjectName { get; set; }
        public string TokenSerialNumber { get; set; }
        public int KeySize { get; set; }
        public string KeyLabel { get; set; }
    }
}
