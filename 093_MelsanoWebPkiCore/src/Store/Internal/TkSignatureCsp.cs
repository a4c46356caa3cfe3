/*
 * Signs with a token-held private key: each SignData overload hashes its input locally with the
 * stored digest algorithm, then passes the hash to SignHash, which asks the token to sign it.
 */
using System;
using System.IO;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;

namespace Melsano.WebPkiCore.Store.Internal {
    internal class TkSignatureCsp : ISignatureCsp {

        private readonly Pkcs11Token token;
        private readonly TokenPrivateKey privateKey;
        private readonly DigestAlgorithm digestAlgorithm;

        /// <summary>
        /// Returns true unconditionally, since every instance is constructed with a private key.
        /// </summary>
        public bool CanSign { get { return true; } }


        public TkSignatureCsp(Pkcs11Token token, TokenPrivateKey privateKey, DigestAlgorithm digestAlgorithm) {
            this.token = token;
            this.privateKey = privateKey;
            this.digestAlgorithm = digestAlgorithm;
        }


        public byte[] SignData(byte[] buffer) {
            return SignHash(digestAlgorithm.ComputeHash(buffer));
        }

        public byte[] SignData(Stream inputStream) {
            return SignHash(digestAlgorithm.ComputeHash(inputStream));
        }

        public byte[] SignData(byte[] buffer, int offset, int count) {
            return SignHash(digestAlgorithm.ComputeHash(buffer, offset, count));
        }

        /// <summary>
        /// A precomputed hash must come from the same digestAlgorithm, because that algorithm is
        /// handed to the token alongside the hash.
        /// </summary>
        public byte[] SignHash(byte[] hash) {
            return token.SignHash(privateKey, hash, digestAlgorithm);
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature) {
            throw new NotImplementedException();
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature) {
            throw new NotImplementedException();
        }

    }

}
