using Melsano.Amplia.Site.Utils;
using System;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Cryptography.KeyDerivation;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services {

    /// <summary>
    /// Derives a key from a password and packs every setting needed to derive it again into a
    /// Base64 string, so later option changes never make old keys unreachable.
    /// </summary>
    public class RepeatablePasswordKeyDerivator : IRepeatablePasswordKeyDerivator {

        private readonly IOptions<RepeatablePasswordKeyDerivatorOptions> optionsAccessor;
        private readonly RandomNumberGenerator rng;


        public RepeatablePasswordKeyDerivator(IOptions<RepeatablePasswordKeyDerivatorOptions> options) {
            this.optionsAccessor = options;
            // One generator is kept for the instance and used for every salt.
            rng = RandomNumberGenerator.Create();
        }

        /// <summary>
        /// Options are read on each call, so new settings only affect keys derived after the
        /// change.
        /// </summary>
        public KeyDerivationResult DeriveKey(string password, int keyByteLength) {
            var options = optionsAccessor.Value;
            /*
             * Generate the given number of random bytes
             */
            byte[] salt = new byte[options.SaltByteLength];
            rng.GetBytes(salt);
            /*
             * Derive a new key from the given salt and the options
             */
            byte[] key = KeyDerivation.Pbkdf2(password, salt, options.Prf, options.IterationCount, keyByteLength);
            /*
             * Also compute the hash of the generated key
             */
            byte[] keyHash = getHashAlgorithm(options.Prf).ComputeHash(key);
            /*
             * Format key derivation params. Since the keyderivation otions can be changed
             * (and we cannot choose new params given a password), we include those params
             * in the keyDerivationParams, along with the actual salt and the hash of the
             * generated key. Then we can allways derive the same key given a password.
             * 
             *  byte 0    = protocol version (0x91)
             *  byte 1-4  = PRF (32 bit, big endian)
             *  byte 5-8  = iteration count (32 bit, big endian)
             *  byte 9-12 = salt length (32 bit, big endian)
             *  byte 13-16 = key length (32 bit, big endian)
             *  byte 17+  = random salt
             *  byte + saltlen = hash of the derived key
             */
            var keyDerivationParams = new byte[1 + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + salt.Length + keyHash.Length];
            // Marker byte that TryRederiveKey dispatches on; a different layout needs a new
            // marker, not a change to this one.
            keyDerivationParams[0] = 0x91;
            writeNetworkByteOrder(keyDerivationParams, 1, (uint)options.Prf);
            writeNetworkByteOrder(keyDerivationParams, 5, (uint)options.IterationCount);
            writeNetworkByteOrder(keyDerivationParams, 9, (uint)options.SaltByteLength);
            writeNetworkByteOrder(keyDerivationParams, 13, (uint)keyByteLength);
            // Salt starts at offset 17, after the marker and four 4-byte fields; the check hash
            // fills the rest, e.g. 16 salt bytes with HMACSHA256 give 17 + 16 + 32 = 65 bytes.
            Buffer.BlockCopy(salt, 0, keyDerivationParams, 1 + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint), salt.Length);
            Buffer.BlockCopy(keyHash, 0, keyDerivationParams, 1 + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + salt.Length, keyHash.Length);
            /*
             * Return result and key derivation params
             */
            return new KeyDerivationResult {
                Key = key,
                KeyDerivationParams = Convert.ToBase64String(keyDerivationParams)
            };
        }

        /// <summary>
        /// Returns false when the password gives a key whose hash differs from the stored one;
        /// throws FormatException for unreadable params and ArgumentNullException for null input.
        /// </summary>
        public bool TryRederiveKey(string password, string keyDerivationParams, out byte[] key) {
            if (keyDerivationParams == null) {
                throw new ArgumentNullException(nameof(keyDerivationParams));
            }
            /*
             * Check password
             */
            if (password == null) {
                throw new ArgumentNullException(nameof(password));
            }
            /*
             * Parse params and derive the key
             */
            byte[] keyDerivationParamsBytes = Convert.FromBase64String(keyDerivationParams);
            // An empty decode has no marker byte to switch on.
            if (keyDerivationParamsBytes.Length == 0) {
                throw new FormatException($"The given {nameof(keyDerivationParams)} has a bad length");
            }
            switch (keyDerivationParamsBytes[0]) {
                case 0x91:
                    return tryRepeatKeyDerivationV1(keyDerivationParamsBytes, password, out key);
                default:
                    throw new FormatException($"The given {nameof(keyDerivationParams)} has a bad format marker: {keyDerivationParamsBytes[0]}");
            }
        }

        /// <summary>
        /// Any failure here, including a short buffer read, an unsupported PRF or a negative
        /// length, surfaces as FormatException with the cause as inner exception.
        /// </summary>
        private bool tryRepeatKeyDerivationV1(byte[] keyDerivationParams, string password, out byte[] key) {
            try {
                /*
                 * Read params
                 */
                KeyDerivationPrf prf = (KeyDerivationPrf)readNetworkByteOrder(keyDerivationParams, 1);
                int iterationCount = (int)readNetworkByteOrder(keyDerivationParams, 5);
                int saltLength = (int)readNetworkByteOrder(keyDerivationParams, 9);
                int keyLength = (int)readNetworkByteOrder(keyDerivationParams, 13);
                // A zero salt is refused outright.
                if (saltLength == 0) {
                    throw new FormatException($"The given {nameof(keyDerivationParams)} has a bad salt length: {saltLength}");
                }
                byte[] salt = new byte[saltLength];
                Buffer.BlockCopy(keyDerivationParams, 1 + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint), salt, 0, salt.Length);
                // The hash length is not stored; it is whatever remains after the salt, and under
                // 16 bytes is refused.
                int keyHashLength = keyDerivationParams.Length - 1 - sizeof(uint) - sizeof(uint) - sizeof(uint) - sizeof(uint) - salt.Length;
                if (keyHashLength < 16) {
                    throw new FormatException($"The given {nameof(keyDerivationParams)} has a bad key hash length: {keyHashLength}");
                }
                byte[] keyHash = new byte[keyHashLength];
                Buffer.BlockCopy(keyDerivationParams, 1 + sizeof(uint) + sizeof(uint) + sizeof(uint) + sizeof(uint) + salt.Length, keyHash, 0, keyHash.Length);
                /*
                 * Derive the key and the key hash and check if the newly derived key has the same hash 
                 */
                key = KeyDerivation.Pbkdf2(password, salt, prf, iterationCount, keyLength);
                // Comparison runs over every byte so the time taken does not reveal where the
                // hashes first differ.
                return byteArraysEqual(getHashAlgorithm(prf).ComputeHash(key), keyHash);
            } catch (Exception x) {
                throw new FormatException("Bad keyDerivationParams", x);
            }
        }

        /// <summary>
        /// The check hash uses the plain hash matching the PRF, so the stored params need no extra
        /// field for it.
        /// </summary>
        private static HashAlgorithm getHashAlgorithm(KeyDerivationPrf prf) {
            switch (prf) {
                case KeyDerivationPrf.HMACSHA1:
                    return SHA1.Create();
                case KeyDerivationPrf.HMACSHA256:
                    return SHA256.Create();
                case KeyDerivationPrf.HMACSHA512:
                    return SHA512.Create();
                default:
                    throw new NotSupportedException($"{nameof(KeyDerivationPrf)} not supported: {prf}");
            }
        }

        /// <summary>
        /// Constant-time byte-array comparison
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool byteArraysEqual(byte[] a, byte[] b) {
            // Two nulls count as equal; one null or a length mismatch returns early, which only
            // reveals length.
            if (a == null && b == null) {
                return true;
            }
            if (a == null || b == null || a.Length != b.Length) {
                return false;
            }
            var areSame = true;
            // Accumulates with &= instead of returning at the first mismatch to keep the loop
            // length fixed.
            for (var i = 0; i < a.Length; i++) {
                areSame &= (a[i] == b[i]);
            }
            return areSame;
        }

        /// <summary>
        /// Writes a UInt32 to a byte array at the given offset using network byte order (big-endian)
        /// </summary>
        private static void writeNetworkByteOrder(byte[] buffer, int offset, uint value) {
            buffer[offset + 0] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)(value >> 0);
        }

        /// <summary>
        /// Inverse of writeNetworkByteOrder: bytes 00 00 27 10 read back as 10000.
        /// </summary>
        private static uint readNetworkByteOrder(byte[] buffer, int offset) {
            return (((uint)buffer[offset + 0]) << 24)
                | (((uint)buffer[offset + 1]) << 16)
                | (((uint)buffer[offset + 2]) << 8)
                | buffer[offset + 3];
        }
    }
}
