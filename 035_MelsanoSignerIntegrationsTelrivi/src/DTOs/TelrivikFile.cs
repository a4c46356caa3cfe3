/*
 * Wraps file bytes with their SHA-256 hash, created only through the factory methods so the hash
 * always matches the content set at creation.
 */
using System;
using System.Security.Cryptography;

namespace Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs
{
    public class TelrivikFile
    {
        public byte[] Content { get; private set; }
        public string Hash { get; private set; }

        public static TelrivikFile FromBytes(byte[] content)
        {
            var hash = computeHash(content);
            return new TelrivikFile()
            {
                Content = content,
                Hash = hash
            };
        }

        /// <summary>
        /// Invalid Base64 input makes Convert.FromBase64String throw FormatException before any
        /// hashing.
        /// </summary>
        public static TelrivikFile FromBase64(string base64Content)
            => FromBytes(Convert.FromBase64String(base64Content));

        public string ToBase64() => Convert.ToBase64String(Content);

        private static string computeHash(byte[] content)
        {
            using (var sha256 = SHA256.Create())
            {
                // Renders the digest as lowercase hex without dashes, e.g. bytes AB-01 become
                // "ab01".
                return BitConverter.ToString(sha256.ComputeHash(content)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
