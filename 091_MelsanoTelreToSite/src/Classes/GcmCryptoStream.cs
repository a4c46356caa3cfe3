/*
 * Runs a stream through a GcmCryptoTransform built from the given algorithm, IV and starting
 * counter; the transform produces exactly as many bytes as it reads.
 */
using System.IO;
using System.Security.Cryptography;

namespace Melsano.TelreTo.Site.Classes {

    // Generic ICryptoStream implementation for Block Algorithms in Counter (CTR) mode
    public class GcmCryptoStream : CryptoStream {
        private Stream underlyingStream;

        /// <summary>
        /// Reports the wrapped stream's length, which matches the transformed length.
        /// </summary>
        public override long Length {
            get {
                return underlyingStream.Length;
            }
        }

        public GcmCryptoStream(Stream stream, CryptoStreamMode mode, SymmetricAlgorithm algorithm, byte[] iv, int counterInitialValue = 0) :
            base(stream, new GcmCryptoTransform(algorithm, iv, counterInitialValue), mode) {
            underlyingStream = stream;
        }

    }
}
