using System.Security.Cryptography;

namespace Melsano.Pki {
	/// <summary>
	/// Describes the DSA public key algorithm.
	/// </summary>
	public class DSAPKAlgorithm : PKAlgorithm {
		/// <summary>
		/// Initializes a new DSAPKAlgorithm object.
		/// </summary>
		public DSAPKAlgorithm() {}

		/// <summary>
		/// Returns the name "DSA".
		/// </summary>
		public override string Name {
			get { return "DSA"; }
		}

		/// <summary>
		/// Returns the DSA object identifier (OID).
		/// </summary>
		public override string Oid {
			get { return Oids.DSA; }
		}

		/// <summary>
		/// Returns a .NET CSP capable of performing DSA operations.
		/// </summary>
		public DSACryptoServiceProvider GetCsp(DSAPublicKey publicKey) {
			// Only public parameters are imported, so this provider can verify but not sign.
			DSACryptoServiceProvider csp = new DSACryptoServiceProvider();
			csp.ImportParameters(publicKey.DSAParameters);
			return csp;
		}

		public override SignatureAlgorithm GetSignatureAlgorithm(
				DigestAlgorithm digestAlgorithm
			) {
			return new DSASignatureAlgorithm(digestAlgorithm);
		}

		internal override Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier GetAsn1(object algParams) {
			// Like DSASignatureAlgorithm, DSA keys are only read here, never encoded.
			throw new System.NotSupportedException();
		}
	}
}
