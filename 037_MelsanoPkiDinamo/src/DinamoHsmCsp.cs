using System;
using System.Collections.Generic;
using System.IO;
using Dinamo.Hsm;

namespace Melsano.Pki.Dinamo
{
    /// <summary>
    /// Represents a <see cref="ISignatureCsp"/> based on a key pair stored in a DINAMO HSM.
    /// </summary>
    internal class DinamoHsmCsp : ISignatureCsp
    {
        private readonly IDinamoClientConnector clientConnector;
        private readonly string keyId;
        private readonly DigestAlgorithm digestAlgorithm;

        /// <summary>Flag indicating whether the CSP can be used for sign operations.</summary>
        public bool CanSign => true;

        public DinamoHsmCsp(IDinamoClientConnector clientConnector, string keyId, DigestAlgorithm digestAlgorithm)
        {
            this.clientConnector = clientConnector;
            this.keyId = keyId;
            this.digestAlgorithm = digestAlgorithm;
        }

        /// <summary>
        /// Signs a buffer of bytes with the private key.
        /// </summary>
        /// <param name="buffer">The buffer of bytes to sign.</param>
        /// <returns>The signature.</returns>
        public byte[] SignData(byte[] buffer)
        {
            // The data is hashed locally with the chosen digest, and only the hash is sent to the
            // module for signing.
            var hash = digestAlgorithm.ComputeHash(buffer);
            return SignHash(hash);
        }

        /// <summary>
        /// Signs a stream of data with the private key.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <returns>The signature.</returns>
        public byte[] SignData(Stream inputStream)
        {
            using (var memory = new MemoryStream())
            {
                // The whole stream is buffered in memory before hashing, so memory use grows with
                // the stream length.
                inputStream.CopyTo(memory);
                return this.SignData(memory.ToArray());
            }
        }

        /// <summary>
        /// Signs an array slice of bytes with the private key.
        /// </summary>
        /// <param name="buffer">The buffer of bytes.</param>
        /// <param name="offset">The offset at the buffer to start reading.</param>
        /// <param name="count">Number of bytes from the buffer that should be read and signed.</param>
        /// <returns>The signature.</returns>
        public byte[] SignData(byte[] buffer, int offset, int count)
        {
            // The slice is copied so that only the bytes from offset to offset plus count are
            // hashed; Array.Copy throws if that range lies outside the buffer.
            byte[] bytes = new byte[count];
            Array.Copy(buffer, offset, bytes, 0, count);
            return this.SignData(bytes);
        }

        /// <summary>
        /// Signs a hash value with the private key.
        /// </summary>
        /// <param name="hash">The hash to sign.</param>
        /// <returns>The signature.</returns>
        public byte[] SignHash(byte[] hash)
        {
            // This may open the connection on first use, depending on the connector.
            var client = clientConnector.GetClient();

            try
            {
                // The hash must come from the same digest as this instance, because that digest's
                // identifier is what is sent to the module with it.
                return client.SignHash(keyId, hash, PkiDinamoUtil.GetHashAlgorithm(digestAlgorithm));
            }
            catch (DinamoException ex)
            {
                // Errors are logged with the key name and rethrown, so callers keep the original
                // exception type.
                PkiConfig.Logger.Log(
                    LogLevels.Error,
                    $"Error while signing with key {keyId}: {ex.Function} (code: {ex.ErrorCode})",
                    nameof(DinamoPrivateKey)
                );
                throw;
            }
            catch (Exception ex)
            {
                PkiConfig.Logger.Log(
                    LogLevels.Error,
                    $"Error while signing with key {keyId}: {ex}",
                    nameof(DinamoPrivateKey)
                );
                throw;
            }
        }

        public bool VerifyData(byte[] dataSigned, byte[] signature)
        {
            throw new NotImplementedException();
        }

        public bool VerifyHash(byte[] hashSigned, byte[] signature)
        {
            throw new NotImplementedException();
        }
    }
}
