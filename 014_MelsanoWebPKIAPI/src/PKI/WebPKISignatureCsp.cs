/*
 * Implements the signature and encryption interfaces over RSACryptoServiceProvider.
 * WebPkiRSASignatureCsp builds or receives a provider and a hash object for its digest algorithm.
 * It hashes with that object for SignData and VerifyData and passes the digest OID for SignHash
 * and VerifyHash. WebPkiRSAEncryptionCsp decrypts with the held provider, turning RSAEncryption
 * parameters into the provider's OAEP flag, and encrypts through a public key.
 */
using System;
using System.Security.Cryptography;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Security.Cryptography.X509Certificates;
using PublicKey = Melsano.Pki.PublicKey;

namespace Melsano.WebPKI.API.PKI {
    internal class WebPkiRSASignatureCsp : ISignatureCsp {

        private DigestAlgorithm digestAlgorithm;
        /// <summary>
        /// One hash object from GetCsp is reused by every SignData and VerifyData call on this
        /// instance.
        /// </summary>
        private HashAlgorithm digestCsp;
        private RSACryptoServiceProvider rsaCsp;
        /// <summary>
        /// Drives CanSign only. The Sign methods do not check it, so signing with a public-only key
        /// fails inside the provider.
        /// </summary>
        private bool hasPrivateKey;

        internal WebPkiRSASignatureCsp(DigestAlgorithm digestAlgorithm, RSAParameters rsaParams) {

            this.digestAlgorithm = digestAlgorithm;
            this.digestCsp = digestAlgorithm.GetCsp();

            rsaCsp = new RSACryptoServiceProvider();
            this.rsaCsp.ImportParameters(rsaParams);
            // PublicOnly is true when rsaParams carry no private components, e.g. parameters built
            // from a certificate alone.
            this.hasPrivateKey = !rsaCsp.PublicOnly;
        }

        internal WebPkiRSASignatureCsp(DigestAlgorithm digestAlgorithm, RSAPublicKey publicKey) {

            this.digestAlgorithm = digestAlgorithm;
            this.digestCsp = digestAlgorithm.GetCsp();
            this.rsaCsp = new RSACryptoServiceProvider();
            this.rsaCsp.ImportParameters(publicKey.RSAParameters);
            this.hasPrivateKey = false;
        }

        /// <summary>
        /// Keeps the caller's provider rather than a copy, so WebPkiCapiKey's cached key is shared
        /// with this instance.
        /// </summary>
        internal WebPkiRSASignatureCsp(DigestAlgorithm digestAlgorithm, RSACryptoServiceProvider rsaCSP) {
            this.digestAlgorithm = digestAlgorithm;
            this.digestCsp = digestAlgorithm.GetCsp();
            this.rsaCsp = rsaCSP;
            this.hasPrivateKey = !rsaCSP.PublicOnly;
        }

        public bool CanSign { get { return hasPrivateKey; } }

        public byte[] SignData(byte[] buffer) {
            return this.rsaCsp.SignData(buffer, this.digestCsp);
        }

        public byte[] SignData(System.IO.Stream inputStream) {
            return this.rsaCsp.SignData(inputStream, this.digestCsp);
        }

        public byte[] SignData(byte[] buffer, int offset, int count) {
            return this.rsaCsp.SignData(buffer, offset, count, this.digestCsp);
        }

        public byte[] SignHash(byte[] hash) {
            // The hash must already be computed with digestAlgorithm, e.g. 32 bytes for SHA-256;
            // the OID tells the provider which algorithm to encode.
            return this.rsaCsp.SignHash(hash, this.digestAlgorithm.Oid);
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature) {
            return this.rsaCsp.VerifyData(dataSigned, this.digestCsp, signature);
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature) {
            return this.rsaCsp.VerifyHash(hashSigned, this.digestAlgorithm.Oid, signature);
        }
    }


    class WebPkiRSAEncryptionCsp : IEncryptionCsp {

        private readonly RSACryptoServiceProvider rsaCsp;
        private readonly PublicKey publicKey;

        public WebPkiRSAEncryptionCsp(RSACryptoServiceProvider rsaCsp, PublicKey publicKey) {
            this.rsaCsp = rsaCsp;
            this.publicKey = publicKey;
        }

        public bool CanDecrypt {
            // True whenever a provider was passed in, even one holding only a public key.
            get { return rsaCsp != null; }
        }

        public byte[] Decrypt(byte[] data, EncryptionParameters parameters) {

            if (!CanDecrypt)
                throw new NotSupportedException("This encryption CSP instance does not have private key to decrypt");
            // Padding is resolved first, so unsupported parameters throw before any decryption is
            // tried.
            var padding = this.getPadding(parameters);
            return rsaCsp.Decrypt(data, padding);
        }

        public byte[] Encrypt(byte[] data, EncryptionParameters parameters) {
           // Encryption uses the separate public key, not rsaCsp.
           return publicKey.GetEncryptionCsp().Encrypt(data, parameters);
        }

        /// <summary>
        /// Returns the fOAEP flag of RSACryptoServiceProvider.Decrypt: true for OAEP with SHA-1,
        /// false for PKCS#1 v1.5. Anything else throws.
        /// </summary>
        private bool getPadding(EncryptionParameters parameters) {
            if (!(parameters is RSAEncryption))
                throw new ArgumentException(string.Format("Unknown encryption parameter type: {0}", parameters.GetType()), "parameters");
            var par = parameters as RSAEncryption;
            if (par == RSAEncryption.OaepSHA1)
                return true;
            else if (par == RSAEncryption.Pkcs1)
                return false;
            else
                throw new NotSupportedException(string.Format("Not supported RSA encryption padding parameter: {0}", par));
        }
    }
}
