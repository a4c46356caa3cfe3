/*
 * Maps an RSA key size and a digest algorithm to the DINAMO client's own enum values, throwing
 * NotSupportedException for anything outside a fixed set.
 */
using System;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo {

    public class PkiDinamoUtil {
        /// <summary>
        /// Only these four exact sizes match, so a size such as 3072 falls to the default and
        /// throws.
        /// </summary>
        public static DinamoClient.KEY_ALG GetRsaAlgorithm(Int32 keySize) {
            switch (keySize) {
                case 512: return DinamoClient.KEY_ALG.ALG_RSA_512;
                case 1024: return DinamoClient.KEY_ALG.ALG_RSA_1024;
                case 2048: return DinamoClient.KEY_ALG.ALG_RSA_2048;
                case 4096: return DinamoClient.KEY_ALG.ALG_RSA_4096;

                default:
                    throw new NotSupportedException($"RSA key size not supported: {keySize}");
            }
        }

        /// <summary>
        /// Anything other than these five values reaches the throw. When called from the HSM
        /// signing CSP, that exception is logged and rethrown before any sign request is sent.
        /// </summary>
        public static DinamoClient.HASH_ALG GetHashAlgorithm(DigestAlgorithm hashAlgorithm) {
            if (hashAlgorithm == DigestAlgorithm.MD5) return DinamoClient.HASH_ALG.ALG_MD5;
            if (hashAlgorithm == DigestAlgorithm.SHA1) return DinamoClient.HASH_ALG.ALG_SHA1;
            if (hashAlgorithm == DigestAlgorithm.SHA256) return DinamoClient.HASH_ALG.ALG_SHA2_256;
            if (hashAlgorithm == DigestAlgorithm.SHA384) return DinamoClient.HASH_ALG.ALG_SHA2_384;
            if (hashAlgorithm == DigestAlgorithm.SHA512) return DinamoClient.HASH_ALG.ALG_SHA2_512;

            throw new NotSupportedException($"Hash algorithm not supported: {hashAlgorithm}");
        }
    }
}
