/*
 * Wraps a Bouncy Castle IDigest as an ICryptoTransform that copies data through unchanged while
 * feeding every byte to the digest, so it can sit in a CryptoStream chain and hash whatever
 * passes. TransformBlock calls stream the data in, and TransformFinalBlock feeds the last bytes
 * and finishes the digest into the Hash property, which can be read only after that call.
 */
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;

namespace Melsano.TelreTo.Site.Classes {

    // Generic ICryptoTransform implementation for BouncyCasle.NET algorithms that use the Digest API
    public class BouncyCastleCryptoTransform : ICryptoTransform {
        private IDigest underlyingDigestAlgorithm;
        private byte[] hash;

        /// <summary>
        /// A block size of one lets callers pass any byte count, since hashing needs no alignment.
        /// </summary>
        public int InputBlockSize { get { return 1; } }

        public int OutputBlockSize { get { return 1; } }

        public bool CanTransformMultipleBlocks { get { return true; } }

        public bool CanReuseTransform { get { return false; } }

        public void Dispose() {
            underlyingDigestAlgorithm = null;
        }

        public byte[] Hash {
            get {
                // The hash stays null until TransformFinalBlock has run, so reading it earlier
                // throws.
                if (hash == null) {
                    throw new InvalidOperationException("Hash cannot be accessed at this time");
                }
                return hash;
            }
        }

        public BouncyCastleCryptoTransform(IDigest digest) {
            underlyingDigestAlgorithm = digest;
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
            Array.Copy(inputBuffer, inputOffset, outputBuffer, outputOffset, inputCount);
            underlyingDigestAlgorithm.BlockUpdate(inputBuffer, inputOffset, inputCount);
            return inputCount;
        }

        public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
            byte[] output;
            if (inputCount > 0) {
                underlyingDigestAlgorithm.BlockUpdate(inputBuffer, inputOffset, inputCount);
                output = new byte[inputCount];
                Array.Copy(inputBuffer, inputOffset, output, 0, inputCount);
            } else {
                output = new byte[0];
            }
            // The output size comes from the digest itself, for example 32 bytes for a SHA-256
            // digest.
            hash = new byte[underlyingDigestAlgorithm.GetDigestSize()];
            underlyingDigestAlgorithm.DoFinal(hash, 0);
            return output;
        }

    }

}
