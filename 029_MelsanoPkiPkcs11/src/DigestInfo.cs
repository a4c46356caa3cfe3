using Melsano.Pki.Pkcs11.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Utility functions for handling the DigestInfo object.
    /// </summary>
    internal static class DigestInfo
    {

        /// <summary>
        /// Magic prefixes for digest algorithms.
        /// </summary>
        private static readonly Dictionary<DigestAlgorithm, byte[]> DigestIds =
            new Dictionary<DigestAlgorithm, byte[]>
        {
            {
                DigestAlgorithm.MD5,
                new byte[] {
                    0x30, 0x20, 0x30, 0x0c, 0x06, 0x08, 0x2a, 0x86,
                    0x48, 0x86, 0xf7, 0x0d, 0x02, 0x05, 0x05, 0x00,
                    0x04, 0x10
                }
            },
            {
                DigestAlgorithm.SHA1,
                new byte[] {
                    0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e,
                    0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14
                }
            },
            {
                DigestAlgorithm.SHA256,
                new byte[] {
                    0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
                    0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05,
                    0x00, 0x04, 0x20 
                }
            },
            {
                DigestAlgorithm.SHA384,
                new byte[] {
                    0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
                    0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05,
                    0x00, 0x04, 0x30
                }
            },
            {
                DigestAlgorithm.SHA512,
                new byte[] {
                    0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86,
                    0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05,
                    0x00, 0x04, 0x40
                }
            }
        };

        /// <summary>
        /// Build a DigestInfo structure for signature computation.
        /// </summary>
        /// <param name="digestAlgorithm">The digest algorithm.</param>
        /// <param name="digestValue">The digest value.</param>
        /// <returns>The encoded structure.</returns>
        public static byte[] Encode(DigestAlgorithm digestAlgorithm, byte[] digestValue)
        {
            // Check if the digest algorithm length is ok
            digestAlgorithm.CheckLength(digestValue);

            // The stream collects the fixed prefix followed by the raw digest.
            using (var ms = new System.IO.MemoryStream())
            {
                // Make sure that algorithm is supported
                if (!DigestIds.Keys.Contains(digestAlgorithm))
                {
                    // The length check above succeeds for any algorithm, but only algorithms with
                    // a prefix in the table can be encoded.
                    throw new Pkcs11NotSupportedException($"Digest algorithm not supported: {digestAlgorithm.Name} ({digestAlgorithm.Oid})");
                }

                // Append digest prefix
                var prefix = DigestIds[digestAlgorithm];
                // The prefix must come first and the digest right after it, with nothing in
                // between.
                ms.Write(prefix, 0, prefix.Length);

                // Append digest value
                ms.Write(digestValue, 0, digestValue.Length);

                // Return encoded structure
                return ms.ToArray();
            }
        }
    }
}
