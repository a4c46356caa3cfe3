/*
 * Describes RSA capabilities: key-pair generation support and minimum and maximum key sizes.
 */
namespace Melsano.WebPKI.API.Models {
    public class MechanismsModel {

        public bool RsaGenerateKeyPair { get; set; }

        public int RsaMinKeySize { get; set; }

        public int RsaMaxKeySize { get; set; }

    }
}
