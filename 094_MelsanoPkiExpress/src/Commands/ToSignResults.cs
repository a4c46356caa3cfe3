using System;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Result of the start-* commands: the hash to be signed outside and its digest algorithm, one
	/// per line (Base64 hash, algorithm name, algorithm OID) unless -js/-b64 is given.
	/// </summary>
	internal class ToSignHashResult {

		public byte[] ToSignHash { get; set; }

		public string DigestAlgorithmName { get; set; }

		public string DigestAlgorithmOid { get; set; }

		public override string ToString() {
			return Convert.ToBase64String(ToSignHash) + Environment.NewLine + DigestAlgorithmName + Environment.NewLine + DigestAlgorithmOid;
		}
	}

	/// <summary>
	/// Result of start-auth: the data (nonce) to be signed and the digest algorithm to sign it with.
	/// </summary>
	internal class ToSignDataResult {

		public byte[] ToSignData { get; set; }

		public string DigestAlgorithmName { get; set; }

		public string DigestAlgorithmOid { get; set; }

		public override string ToString() {
			return Convert.ToBase64String(ToSignData) + Environment.NewLine + DigestAlgorithmName + Environment.NewLine + DigestAlgorithmOid;
		}
	}
}
