/*
 * Carries an RSA key-pair generation flag and a minimum and maximum key size as plain settable
 * properties.
 */
namespace Melsano.WebPki.CommonApi {
    public class MechanismsModel {
        public MechanismsModel() { }

        public bool RsaGenerateKeyPair { get; set; }
        public int RsaMinKeySize { get; set; }
        public int RsaMaxKeySize { get; set; }
    }
}
