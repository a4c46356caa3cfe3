/*
 * Adds to the key-pair result which PKCS#11 module was used.
 */
namespace Melsano.WebPki.CommonApi {
    public class GenerateTokenKeyPairResponse : GenerateKeyPairResponse {
        public string Pkcs11ModuleUsed { get; set; }
    }
}
