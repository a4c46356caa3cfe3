using BC.Asn1;
using System;
using System.IO;

namespace Melsano.Pki {

	/// <summary>
	/// Representes an Asn1 OCTET STRING whose bytes are lazily loaded.
	/// </summary>
	internal class LazyLoadedOctetString : Asn1Object, IDisposable {
		/// <summary>
		/// The full content is held in memory. The laziness lies only in deferring the wrapping,
		/// not the reading.
		/// </summary>
		private byte[] bytes;

		/// <summary>
		/// Creates a LazyLoadedOctetString from a existent byte[].
		/// </summary>
		/// <param name="bytes">The OCTET STRING bytes</param>
		public LazyLoadedOctetString(byte[] bytes) {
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
		/// The inherited encode().
		/// </summary>
		/// <param name="output">The output DerStream</param>
		internal override void Encode(DerOutputStream output) {
			// Writes the OCTET STRING tag with the raw bytes, so re-encoding reproduces the
			// original content value.
			output.WriteEncoded(Asn1Tags.OctetString, bytes);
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

		/// <summary>
		/// Doesn't work because it would have to read all the OCTET STRING to compare it.
		/// </summary>
		/// <param name="o">The object to compare with</param>
		/// <returns>Never returns</returns>
		protected override bool Asn1Equals(Asn1Object o) {
			// Equality and hashing throw, so this object must never be used as a dictionary key or
			// compared through ASN.1 equality.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Doesn't work because it would have to read all the OCTET STRING to compute its hashcode.
		/// </summary>
		/// <returns>Never returns</returns>
		protected override int Asn1GetHashCode() {
			throw new NotSupportedException();
		}
	}
}
