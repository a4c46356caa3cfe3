/*
 * Wraps a macOS keychain private key handle as signing and decryption providers. The key hands its
 * handle and public key to each provider it creates. The providers call MacKeychainInterop with
 * that handle, and before any private-key operation they check the owning key's disposed flag.
 * Verification and encryption go through the public key instead. Signing hashes the data with the
 * chosen digest and signs that digest. RSA keys fall back to a raw signature over an encoded
 * DigestInfo.
 */
using Melsano.Pki;
using System;

namespace Melsano.WebPkiCore.Store.Internal.Mac
{
    public class MacKeychainPrivateKey : IPrivateKey
    {
        /// <summary>
        /// Native key handle, passed unchanged to every provider created here.
        /// </summary>
        private nint iHandle;
        private PublicKey publicKey;
        private bool disposed = false;

        public MacKeychainPrivateKey(nint iHandle, PublicKey publicKey)
        {
            this.iHandle = iHandle;
            this.publicKey = publicKey;
        }


        /// <summary>
        /// Only sets the flag. Providers already handed out see it through IsDisposed and throw on
        /// later signing or decryption.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
        }

        public bool IsDisposed
        {
            get { return this.disposed; }
        }

        /// <summary>
        /// The digest chosen here is fixed for the provider's lifetime. SignData uses it to hash,
        /// and SignHash uses it to tell the keychain which digest the hash came from.
        /// </summary>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            if (this.IsDisposed) throw new ObjectDisposedException("MacKeychainPrivateKey");

            return new MacKeychainSignatureCsp(
                iHandle,
                this,
                publicKey,
                digestAlgorithm
            );
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            if (this.IsDisposed) throw new ObjectDisposedException("MacKeychainPrivateKey");

            return new MacKeychainEncryptionCsp(
                iHandle,
                this,
                publicKey
                );
        }

    }


    public class MacKeychainSignatureCsp : ISignatureCsp
    {

        private nint iHandle;
        private MacKeychainPrivateKey privateKey;
        private PublicKey publicKey;
        private DigestAlgorithm digestAlgorithm;

        public MacKeychainSignatureCsp(nint iHandle,
            MacKeychainPrivateKey privateKey,
            PublicKey publicKey,
            DigestAlgorithm digestAlgorithm
            )
        {
            this.iHandle = iHandle;
            this.privateKey = privateKey;
            this.publicKey = publicKey;
            this.digestAlgorithm = digestAlgorithm;
        }

        public bool CanSign
        {
            get { return true; }
        }

        public byte[] SignData(byte[] buffer)
        {
            return this.SignHash(digestAlgorithm.ComputeHash(buffer));
        }

        public byte[] SignData(System.IO.Stream inputStream)
        {
            return this.SignHash(digestAlgorithm.ComputeHash(inputStream));
        }

        /// <summary>
        /// Signs a copy of the slice. For example, offset 4 and count 10 sign bytes 4 through 13. A
        /// range past the buffer end makes Array.Copy throw.
        /// </summary>
        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            byte[] buffer2 = new byte[count];
            Array.Copy(buffer, offset, buffer2, 0, count);
            return this.SignData(buffer2);
        }

        public byte[] SignHash(byte[] hash)
        {
            // All SignData overloads end here, so hashing has already run before this check.
            if (privateKey.IsDisposed)
            {
                throw new ObjectDisposedException("MacKeychainPrivateKey");
            }

            try
            {
                // First attempt: the keychain signs the digest, given the OIDs of the key
                // algorithm and of the digest.
                return MacKeychainInterop.SignDigest(iHandle, publicKey.Algorithm.Oid, digestAlgorithm.Oid, hash);
            }
            catch
            {
                // Non-RSA keys have no fallback, so the original exception propagates.
                if (publicKey.Algorithm != PKAlgorithm.RSA)
                {
                    throw;
                }

                try
                {
                    Logger.Info("SignDigest failed, start SignRaw Attempt");
                    // Encodes the digest algorithm identifier together with the hash as DigestInfo
                    // and asks the keychain to sign those bytes directly.
                    return MacKeychainInterop.SignRaw(iHandle, Melsano.WebPki.CommonApi.DigestInfo.Encode(digestAlgorithm, hash));
                }
                catch (Exception ex)
                {
                    Logger.Error($"SignRaw failed: {ex}");
                }
                // This bare throw belongs to the outer catch. If the fallback also fails, its
                // error is only logged and the original SignDigest exception is rethrown.
                throw;
            }
        }

        /// <summary>
        /// Uses only the public key, so verification keeps working after the private key is
        /// disposed.
        /// </summary>
        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            return publicKey.VerifyData(digestAlgorithm, dataSigned, signature);
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            return publicKey.VerifyHash(digestAlgorithm, hashSigned, signature);
        }
    }

    public class MacKeychainEncryptionCsp : IEncryptionCsp
    {
        private nint iHandle;
        private MacKeychainPrivateKey privateKey;
        private PublicKey publicKey;

        public MacKeychainEncryptionCsp(nint iHandle,
            MacKeychainPrivateKey privateKey,
            PublicKey publicKey)
        {
            this.iHandle = iHandle;
            this.privateKey = privateKey;
            this.publicKey = publicKey;
        }

        public bool CanDecrypt
        {
            // True whenever a key object was supplied, even if it has since been disposed.
            get { return privateKey != null; }
        }

        public byte[] Decrypt(byte[] data, EncryptionParameters parameters)
        {
            if (privateKey.IsDisposed)
            {
                throw new ObjectDisposedException("MacKeychainPrivateKey");
            }

            MacKeychainInterop.PaddingAlgorithms paddingAlgorithm = getPaddingAlgorithm(parameters);
            return MacKeychainInterop.Decrypt(this.iHandle, paddingAlgorithm, data);
        }

        /// <summary>
        /// Goes through the public key's own provider, with no keychain call and no disposed check.
        /// </summary>
        public byte[] Encrypt(byte[] data, EncryptionParameters parameters)
        {
            return publicKey.GetEncryptionCsp().Encrypt(data, parameters);
        }

        /// <summary>
        /// Matches the predefined RSAEncryption values; for example, OaepSHA256 maps to
        /// RSAEncryptionOaepSHA256. Any other RSA variant, or a non-RSA parameters object, throws
        /// NotSupportedException. A null argument fails at the GetType call.
        /// </summary>
        private MacKeychainInterop.PaddingAlgorithms getPaddingAlgorithm(EncryptionParameters parameters)
        {
            RSAEncryption rsaParameters = parameters as RSAEncryption;
            if (rsaParameters == null)
            {
                throw new NotSupportedException($"Unknown encryption parameters type: {parameters.GetType()}");
            }

            if (rsaParameters == RSAEncryption.Pkcs1)
            {
                return MacKeychainInterop.PaddingAlgorithms.RSAEncryptionPkcs1;
            }
            if (rsaParameters == RSAEncryption.OaepSHA1)
            {
                return MacKeychainInterop.PaddingAlgorithms.RSAEncryptionOaepSHA1;
            }
            if (rsaParameters == RSAEncryption.OaepSHA256)
            {
                return MacKeychainInterop.PaddingAlgorithms.RSAEncryptionOaepSHA256;
            }
            if (rsaParameters == RSAEncryption.OaepSHA384)
            {
                return MacKeychainInterop.PaddingAlgorithms.RSAEncryptionOaepSHA384;
            }
            if (rsaParameters == RSAEncryption.OaepSHA512)
            {
                return MacKeychainInterop.PaddingAlgorithms.RSAEncryptionOaepSHA512;
            }
            throw new NotSupportedException($"Unknown padding parameter: {rsaParameters}");
        }
    }
}
