/*
 * Connects an ITimestampRequester to a timestamp-client interface. It stores one digest algorithm,
 * which is SHA-256 when the one-argument constructor is used. That algorithm picks the
 * BouncyCastle digest object and also labels the bytes sent for a timestamp. GetTimeStampToken
 * passes those bytes to the requester without changing them and returns the encoded token.
 */
using System;
using Melsano.Pki.Cades;
using Melsano.Pki.Util;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace Melsano.Pki.Pades.Valdeza {
	internal class TsaClientPki {
		private DigestAlgorithm digestAlgorithm;
		private ITimestampRequester timestampRequester;

		public TsaClientPki(ITimestampRequester timestampRequester) : this(timestampRequester, DigestAlgorithm.SHA256) {
		}

		public TsaClientPki(ITimestampRequester timestampRequester, DigestAlgorithm digestAlgorithm) {
			this.timestampRequester = timestampRequester;
			this.digestAlgorithm = digestAlgorithm;
		}

		public int GetTokenSizeEstimate() {
			// The estimate is fixed and does not depend on the digest algorithm or on the
			// requester.
			return 5 * 1024;
		}

		/// <summary>
		/// Returns the hash algorithm according to the digest algorithm defined in the properties.
		/// </summary>
		public IDigest GetMessageDigest() {
			// Only MD5, SHA-1 and SHA-256 give a digest object. SHA-384, SHA-512 and any other
			// value throw NotSupportedException.
			if (this.digestAlgorithm == DigestAlgorithm.MD5) {
				return new MD5Digest();
			} else if (this.digestAlgorithm == DigestAlgorithm.SHA1) {
				return new Sha1Digest();
			} else if (this.digestAlgorithm == DigestAlgorithm.SHA256) {
				return new Sha256Digest();
			} else if (this.digestAlgorithm == DigestAlgorithm.SHA384) {
				throw new NotSupportedException(t.A(1625858979));
			} else if (this.digestAlgorithm == DigestAlgorithm.SHA512) {
				throw new NotSupportedException(t.A(1625858960));
			}

			throw new NotSupportedException();
		}

		public byte[] GetTimeStampToken(byte[] toBeHashed) {
			var digest = new DigestAlgorithmAndValue(this.digestAlgorithm, toBeHashed);

			var ts = this.timestampRequester.GetTimestamp(digest);
			return ts.EncodedValue;
		}
	}
}
