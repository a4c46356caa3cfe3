/*
 * Supplies the hex formatting and hash selection used to compare certificate thumbprints.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Melsano.Audit.Client
{
    internal static class InternalUtil
    {
        public static string ConvertToHexString(byte[] content)
        {
            // Writes each byte as two lowercase hex digits, so 20 bytes become 40 characters. The
            // comparison in the handler ignores case.
            return String.Join("", content.Select(b => b.ToString("x2")));
        }
        
        public static HashAlgorithmName GetHashAlgorithmNameByLength(int byteLength)
        {
            // Maps a digest length in bytes to the matching SHA algorithm, and any other length
            // throws NotSupportedException.
            return byteLength switch
            {
                20 => HashAlgorithmName.SHA1,
                32 => HashAlgorithmName.SHA256,
                48 => HashAlgorithmName.SHA384,
                64 => HashAlgorithmName.SHA512,
                _ => throw new NotSupportedException($"Unsupported hash length: {byteLength}")
            };
        }
        
        public static HashAlgorithm GetHashAlgorithmByLength(int byteLength)
        {
            return HashAlgorithm.Create(GetHashAlgorithmNameByLength(byteLength).Name);
        }
    }
}
