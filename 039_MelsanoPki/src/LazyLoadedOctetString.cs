using Org.BouncyCastle.Asn1;
using System;
using System.IO;

namespace Melsano.Pki {

	/// <summary>
	/// Representes an Asn1 OCTET STRING whose bytes are lazily loaded.
	/// </summary>
	internal class LazyLoadedOctetString : DerOctetString, IDisposable {
		/// <summary>
		/// The full content is held in memory. The laziness lies only in deferring the wrapping,
		/// not the reading.
		/// </summary>
		private byte[] bytes;

		/// <summary>
		/// Creates a LazyLoadedOctetString from a existent byte[].
		/// </summary>
		/// <param name="bytes">The OCTET STRING bytes</param>
		public LazyLoadedOctetString(byte[] bytes) : base(bytes) {
			this.bytes = bytes;
		}

		/// <summary>
		/// Hashes the OCTET STRING with the given digest algorithm.
		/// </summary>
		/// <param name="da">The digest algorithm</param>
		/// <returns>The digest of the OCTET STRING bytes</returns>
		public byte[] ComputeDigest(DigestAlgorithm da) {
			return da.ComputeHash(bytes);
		}


		/// <summary>
		/// Write the OCTET STRING in the given stream.
		/// </summary>
		/// <param name="st">The stream to write to in</param>
		public void Write(Stream st) {
			st.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Disposes this OCTET STRING.
		/// </summary>
		public void Dispose() {
		}


	}
}
