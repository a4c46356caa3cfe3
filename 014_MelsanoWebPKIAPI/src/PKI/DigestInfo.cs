/*
 * Builds an encoded digest block by putting a fixed byte prefix for the chosen algorithm in front
 * of a raw hash value. Encode is the only entry point, and the prefix table covers SHA1, SHA256,
 * SHA384 and SHA512.
 */
using Melsano.Pki;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.WebPki.CommonApi {
	public static class DigestInfo {
		/// <summary>
		/// Each prefix is written byte for byte ahead of the digest, so changing any entry changes
		/// every encoded result for that algorithm.
		/// </summary>
		private static readonly Dictionary<DigestAlgorithm, byte[]> DigestIds = new Dictionary<DigestAlgorithm, byte[]>(){
			[DigestAlgorithm.SHA1] = new byte[] { 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 },
			[DigestAlgorithm.SHA256] = new byte[] { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 },
			[DigestAlgorithm.SHA384] = new byte[] { 0x30, 0x41, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x02, 0x05, 0x00, 0x04, 0x30 },
			[DigestAlgorithm.SHA512] = new byte[] { 0x30, 0x51, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x03, 0x05, 0x00, 0x04, 0x40 }
		};

		/// <summary>
		/// The output is the prefix followed by the digest, with nothing else added. The SHA256
		/// prefix has 19 bytes, so a 32-byte hash yields a 51-byte result.
		/// </summary>
		public static byte[] Encode(DigestAlgorithm digestAlgorithm, byte[] digestValue) {
			// The length check runs before the supported-algorithm test, so it also sees
			// algorithms that are missing from the table.
			digestAlgorithm.CheckLength(digestValue);
			using (MemoryStream digestInfo = new MemoryStream()) {
				// Any algorithm that is not one of the four table keys ends here with
				// AlgorithmNotSupported, and the message names it by name and OID.
				if (!DigestIds.Keys.Contains(digestAlgorithm)) {
					throw new WebPkiException(string.Format("Digest algorithm not supported: {0} ({1})", digestAlgorithm.Name, digestAlgorithm.Oid), ErrorCodes.AlgorithmNotSupported);
				}
				var digestInfoPrefix = DigestIds[digestAlgorithm];
				// write the digestInfo prefix...
				digestInfo.Write(digestInfoPrefix, 0, digestInfoPrefix.Length);
				// ...+ the hash
				digestInfo.Write(digestValue, 0, digestValue.Length);
				return digestInfo.ToArray();
			}

		}
	}
}
