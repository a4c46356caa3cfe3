/*
 * Computes digests of byte arrays, either with BouncyCastle digests or, for SHA-512, through
 * Pki.DigestAlgorithm.
 */
using Melsano.TelreTo.Api;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using System;

namespace Melsano.TelreTo.Site.Classes.Digest
{
    public static class DigestUtil
    {
        /// <summary>
        /// Feeds every byte into the digest and reads the result into an array sized by the digest.
        /// BouncyCastle's DoFinal also resets the digest.
        /// </summary>
        public static byte[] CalculateHash(IDigest digest, byte[] bytes)
        {
            digest.BlockUpdate(bytes, 0, bytes.Length);
            var value = new byte[digest.GetDigestSize()];
            digest.DoFinal(value, 0);
            return value;
        }

        /// <summary>
        /// SHA-256 comes first in the tuple even though SHA3-256 is computed first. Each call uses
        /// fresh digest objects.
        /// </summary>
        public static (byte[] sha256, byte[] sha3) CalculateHashes(byte[] bytes)
        {
            var sha3 = CalculateHash(new Sha3Digest(256), bytes);
            var sha256 = CalculateHash(new Sha256Digest(), bytes);
            return (sha256, sha3);
        }

        /// <summary>
        /// Only SHA512 is handled, and any other algorithm throws NotSupportedException.
        /// </summary>
        public static byte[] CalculateHash(this byte[] encodedValue, DigestAlgorithms digestAlg)
        {
            if (digestAlg == DigestAlgorithms.SHA512)
            {
                var pkiDigestAlg = Pki.DigestAlgorithm.SHA512;
                return pkiDigestAlg.ComputeHash(encodedValue);
            }
            throw new NotSupportedException($"Digest algorithm not supported: {digestAlg}");
        }

    }
}
