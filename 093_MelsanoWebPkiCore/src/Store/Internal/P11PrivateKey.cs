/*
 * Pairs a private key stored on a PKCS#11 token with the token that holds it. It hands out
 * signature providers bound to both, while encryption requests throw NotSupportedException.
 */
using System.Security.Cryptography;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;

namespace Melsano.WebPkiCore.Store.Internal {
    internal class P11PrivateKey : IPrivateKey {

        private readonly Pkcs11Token token;
        private readonly TokenPrivateKey privateKey;


        public P11PrivateKey(Pkcs11Token token, TokenPrivateKey privateKey) {
            this.token = token;
            this.privateKey = privateKey;
        }


        /// <summary>
        /// A new provider is built on every call, so each digest algorithm gets its own instance.
        /// </summary>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
            return new TkSignatureCsp(token, privateKey, digestAlgorithm);
        }

        public IEncryptionCsp GetEncryptionCsp() {
            // Only signing goes through the token here, so encryption is not offered.
            throw new NotSupportedException();
        }

    }

}
