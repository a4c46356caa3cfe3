using Melsano.Pki.Pkcs11.Exceptions;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Class for PKCS#11 signature operations.
    /// </summary>
    internal class Pkcs11SignatureCsp : ISignatureCsp
    {

        /// <summary>
        /// The token private key to use for signature operations.
        /// </summary>
        private TokenPrivateKey tokenPrivateKey;

        /// <summary>
        /// The token to use for signature operations.
        /// </summary>
        private Pkcs11Token token;

        /// <summary>
        /// Hashes the data, and is passed to the token so the token can build its signature input.
        /// </summary>
        private DigestAlgorithm digestAlgorithm;

        /// <summary>
        /// May be null; verification then falls back to RSA parameters from the token.
        /// </summary>
        private PublicKey publicKey;

        /// <summary>
        /// Caches the answer from the token; null means the token has not been asked yet.
        /// </summary>
        private bool? canSign = null;

        /// <summary>
        /// Creates a signature CSP.
        /// </summary>
        /// <param name="token">The token to use for signature operations.</param>
        /// <param name="tokenPrivateKey">The token private key to use for signature operations.</param>
        /// <param name="digestAlgorithm">The digest algorithm for this signature CSP.</param>
        public Pkcs11SignatureCsp(Pkcs11Token token, TokenPrivateKey tokenPrivateKey, DigestAlgorithm digestAlgorithm, PublicKey publicKey)
        {
            this.token = token;
            this.tokenPrivateKey = tokenPrivateKey;
            this.digestAlgorithm = digestAlgorithm;
            this.publicKey = publicKey;
        }

        public bool CanSign
        {
            get
            {
                // Asks the token once and caches the answer; if no mechanism info or flags come
                // back, the key counts as unable to sign.
                return (canSign ?? (canSign = InternalUtil.GetKeyMechanismInfo(token, tokenPrivateKey)?.MechanismFlags?.Sign ?? false)).Value;
            }
        }

        /// <summary>
        /// Signs a buffer using this key and digest method.
        /// </summary>
        /// <param name="buffer">The buffer to be signed.</param>
        /// <returns>The buffer signature.</returns>
        public byte[] SignData(byte[] buffer)
        {
            // The data is hashed in software, so only the hash is sent to the token.
            return SignHash(digestAlgorithm.ComputeHash(buffer));
        }

        /// <summary>
        /// Signs a data stream using this key and digest method.
        /// </summary>
        /// <param name="inputStream">The data stream to be signed.</param>
        /// <returns>The data stream signature.</returns>
        public byte[] SignData(System.IO.Stream inputStream)
        {
            return SignHash(digestAlgorithm.ComputeHash(inputStream));
        }

        /// <summary>
        /// Signs a buffer using this key and digest method.
        /// </summary>
        /// <param name="buffer">The byte array containing the data to sign.</param>
        /// <param name="offset">The starting index of the data to sign.</param>
        /// <param name="count">The number of bytes from offset to include in the signature.</param>
        /// <returns>The buffer signature.</returns>
        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            // Hashes only count bytes starting at offset in the buffer.
            return SignHash(digestAlgorithm.ComputeHash(buffer, offset, count));
        }

        /// <summary>
        /// Signs a hash using this key and digest method.
        /// </summary>
        /// <param name="hash">The hash to be signed.</param>
        /// <returns>The hash signature.</returns>
        public byte[] SignHash(byte[] hash)
        {
            // The hash must already have been made with digestAlgorithm; it is not hashed again
            // here.
            return token.SignHash(tokenPrivateKey, hash, digestAlgorithm);
        }


        /// <summary>
        /// Verifies a data signature using the certificate's key.
        /// </summary>
        /// <param name="dataSigned">The data that should be used to verify the signature.</param>
        /// <param name="signature">The signature that should be verified.</param>
        /// <returns>True if the signature is valid.</returns>
        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            // Hashes in software, then uses the same check as VerifyHash.
            return VerifyHash(digestAlgorithm.ComputeHash(dataSigned), signature);
        }

        /// <summary>
        /// Verifies a hash signature using the certificate's key.
        /// </summary>
        /// <param name="hashSigned">The hash that should be used to verify the signature.</param>
        /// <param name="signature">The signature that should be verified.</param>
        /// <returns>True if the signature is valid.</returns>
        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            // Verification needs only the public key, so it runs without the token when a public
            // key was given.
            if (publicKey != null)
            {
                return publicKey.GetSignatureCsp(digestAlgorithm).VerifyHash(hashSigned, signature);
            }
            var rsaPrivateKey = tokenPrivateKey as TokenRsaPrivateKey;
            if (rsaPrivateKey != null)
            { 
                // The software RSA instance holds only public parameters and is disposed once
                // verification is done.
                using (var rsa = RSA.Create())
                {
                    rsa.ImportParameters(rsaPrivateKey.PublicParameters);
                    return PublicKey.GetInstance(rsa).VerifyHash(digestAlgorithm, hashSigned, signature);
                }
            }
            // Other key types with no public key given cannot verify here.
            throw new NotSupportedException(string.Format("Key type {0} does not support signature verification", tokenPrivateKey.Type));
        }
    }
}
