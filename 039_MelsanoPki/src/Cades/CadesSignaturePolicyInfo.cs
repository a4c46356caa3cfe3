using System;
using System.Xml.Serialization;

namespace Melsano.Pki.Cades {
	/// <summary>
	/// Stores information about a signature policy.
	/// </summary>
	/// <remarks>
	/// Can be either the signature-policy-implicit indication or a signature-policy-identifier carrying some or all
	/// information about a signature policy.
	/// </remarks>
	public class CadesSignaturePolicyInfo {
		/// <summary>
		/// Used only by GetImplicitInstance, so an implicit instance has a null Oid, Uri and
		/// Digest.
		/// </summary>
		private CadesSignaturePolicyInfo() {
		}

		/// <summary>
		/// Creates an explicit policy identifier; IsImplicit stays false.
		/// </summary>
		internal CadesSignaturePolicyInfo(string oid, DigestAlgorithm digestAlgorithm, byte[] digestValue, Uri uri) {
			Oid = oid;
			Digest = new DigestAlgorithmAndValue(digestAlgorithm, digestValue);
			Uri = uri;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is an implicity policy (tansparent).
		/// </summary>
		public bool IsImplicit { get; private set; }

		/// <summary>
		/// Gets the OID of the signature policy.
		/// </summary>
		public string Oid { get; private set; }

		/// <summary>
		/// Gets the URI of the signature policy.
		/// </summary>
		public Uri Uri { get; private set; }

		/// <summary>
		/// Gets the digest of the signature policy.
		/// </summary>
		public DigestAlgorithmAndValue Digest { get; private set; }

		internal static CadesSignaturePolicyInfo GetImplicitInstance() {
			var ret = new CadesSignaturePolicyInfo();
			// Only this factory sets the implicit flag, and no OID, URI or digest is attached.
			ret.IsImplicit = true;
			return ret;
		}
	}
}
