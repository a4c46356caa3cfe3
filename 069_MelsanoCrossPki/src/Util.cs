/*
 * Builds a certificate signing request for an RSA key whose private half stays in the keystore.
 * The to-be-signed bytes come from the public key parameters, are signed with SHA-256 through the
 * key's signature CSP, then combined with that precomputed signature. The steps are also exposed
 * separately, so bytes signed elsewhere can be passed back in.
 */
using System;

using Melsano.Pki;

namespace Melsano.CrossPki
{
    static class Util
    {
        public static Csr GenerateCsr(MobileKeyPair keyPair)
        {
            var toSign = GenerateCSRToSign(keyPair.PublicKey);
            var signature = keyPair.PrivateKey.GetSignatureCsp(DigestAlgorithm.SHA256).SignData(toSign);
            return GenerateCsrObject(toSign, signature);
        }

        public static byte[] GenerateCSRToSign(PublicKey publicKey)
        {
            // Only RSAPublicKey is accepted; other key types throw NotSupportedException.
            if (!(publicKey is RSAPublicKey rsa))
            {
                throw new NotSupportedException(string.Format("Public key algorithm not supported: {0}", publicKey));
            }

            var generator = new CsrGenerator();
            generator.SetPublicKeyParameters(rsa.RSAParameters);
            return generator.GetToSignBytes();
        }

        public static String GenerateCsr(byte[] toSign, byte[] signature)
        {
            return GenerateCsrObject(toSign, signature).GetPemEncoded();
        }

        public static Csr GenerateCsrObject(byte[] toSign, byte[] signature)
        {
            var generator = new CsrGenerator();
            // The algorithm is fixed to SHA256WithRSA, so any signature passed in must be SHA-256
            // with RSA over exactly these toSign bytes.
            generator.SetPrecomputedSignature(SignatureAlgorithm.SHA256WithRSA, signature, toSign);
            return generator.GenerateCsr(true);
        }
    }
}
