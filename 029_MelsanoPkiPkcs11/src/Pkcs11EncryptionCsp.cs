using Melsano.Pki.Pkcs11.Exceptions;
using Net.Pkcs11Interop.Common;
using System;
using System.Security.Cryptography;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Class for encryption operations using PKCS#11 tokens.
    /// </summary>
    internal class Pkcs11EncryptionCsp : IEncryptionCsp
    {
        /// <summary>
        /// The token that will be used for encryption operations.
        /// </summary>
        private readonly Pkcs11Token token;

        /// <summary>
        /// The private key inside the token that will be used for encryption.
        /// </summary>
        private readonly TokenPrivateKey tokenPrivateKey;

        /// <summary>
        /// The public key for encryption. If this is null, it will need to be calculated
        /// for encryption.
        /// </summary>
        private readonly PublicKey publicKey;

        /// <summary>
        /// Caches the answer from the token; null means the token has not been asked yet.
        /// </summary>
        private bool? canDecrypt = null;

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="token">The token that will be used for encryption operations.</param>
        /// <param name="tokenPrivateKey">The private key inside the token that will be used for encryption.</param>
        public Pkcs11EncryptionCsp(Pkcs11Token token, TokenPrivateKey tokenPrivateKey, PublicKey publicKey)
        {
            // The token must be the one that holds tokenPrivateKey, because decryption runs on
            // that token.
            this.token = token;
            this.tokenPrivateKey = tokenPrivateKey;
            this.publicKey = publicKey;
        }

        public bool CanDecrypt
        {
            get
            {
                // Asks the token once and caches the answer; if no mechanism info or flags come
                // back, the key counts as unable to decrypt.
                return (canDecrypt ?? (canDecrypt = InternalUtil.GetKeyMechanismInfo(token, tokenPrivateKey)?.MechanismFlags?.Decrypt ?? false)).Value;
            }
        }

        public byte[] Decrypt(byte[] data, EncryptionParameters parameters)
        {
            // Maps the parameters before touching the token, so parameters it does not know fail
            // without a token call.
            PaddingAlgorithms pads = getPaddingAlgorithms(parameters);
            return token.Decrypt(tokenPrivateKey, data, pads);
        }

        public byte[] Encrypt(byte[] data, EncryptionParameters parameters)
        {
            // Encryption needs only the public key, so it runs in software when a public key was
            // given.
            if (publicKey != null)
            {
                return publicKey.GetEncryptionCsp().Encrypt(data, parameters);
            }
            // With no public key given, an RSA key's public parameters read from the token are
            // enough to build one.
            var rsaPrivateKey = tokenPrivateKey as TokenRsaPrivateKey;
            if (rsaPrivateKey != null)
            {
                // The software RSA instance holds only public parameters and is disposed once
                // encryption is done.
                using (var rsa = RSA.Create())
                {
                    rsa.ImportParameters(rsaPrivateKey.PublicParameters);
                    return PublicKey.GetInstance(rsa).GetEncryptionCsp().Encrypt(data, parameters);
                }
            }
            // Other key types with no public key given cannot encrypt here.
            throw new NotSupportedException(string.Format("Key type {0} does not support encryption scheme", tokenPrivateKey.Type));
        }

        /// <summary>
        /// Only RSA parameters are mapped; each known RSAEncryption value matches one token
        /// padding.
        /// </summary>
        private PaddingAlgorithms getPaddingAlgorithms(EncryptionParameters parameters)
        {
            // The type must be checked first, because a null or non-RSA value cannot be compared
            // with the RSAEncryption values.
            var rsaEncParameters = parameters as RSAEncryption;
            if (rsaEncParameters == null)
            {
                throw new NotSupportedException(string.Format("Unknown encryption parameters type: {0}", parameters.GetType()));
            }
            if (rsaEncParameters == RSAEncryption.Pkcs1)
            {
                return PaddingAlgorithms.Pkcs1;
            }
            else if (rsaEncParameters == RSAEncryption.OaepSHA1)
            {
                return PaddingAlgorithms.OaepSHA1;
            }
            else if (rsaEncParameters == RSAEncryption.OaepSHA256)
            {
                return PaddingAlgorithms.OaepSHA256;
            }
            else if (rsaEncParameters == RSAEncryption.OaepSHA384)
            {
                return PaddingAlgorithms.OaepSHA384;
            }
            else if (rsaEncParameters == RSAEncryption.OaepSHA512)
            {
                return PaddingAlgorithms.OaepSHA512;
            }
            // An RSAEncryption value that is not in the list above is rejected rather than given a
            // default padding.
            throw new NotSupportedException(string.Format("Unknown padding parameter: {0}", rsaEncParameters));
        }
    }
}
