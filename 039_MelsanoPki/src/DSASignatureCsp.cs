/*
 * Signs and verifies with DSA by hashing the input with the configured digest, then passing that
 * hash and the digest OID to a DSACryptoServiceProvider. Each constructor creates one hash object
 * that every later call reuses. Each constructor also fixes CanSign, either from the provider's
 * PublicOnly flag or as false when built from a DSAPublicKey.
 */
using System.IO;
using System.Security.Cryptography;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	internal class DSASignatureCsp : ISignatureCsp {
		DigestAlgorithm digestAlgorithm;
		HashAlgorithm hashAlgorithm;
		DSACryptoServiceProvider csp;
		bool canSign;
		
		internal DSASignatureCsp(
				DigestAlgorithm digestAlgorithm,
				DSAParameters parameters
			) {
			this.digestAlgorithm = digestAlgorithm;
			this.hashAlgorithm = digestAlgorithm.GetCsp();
			this.csp = new DSACryptoServiceProvider();
			this.csp.ImportParameters(parameters);
			// PublicOnly is true when the imported parameters lack the private value X, so only
			// parameters that include X allow signing.
			this.canSign = !this.csp.PublicOnly;
		}

		/// <summary>
		/// Initializes this DSASignatureCsp object using the passed DSAPublicKey.
		/// </summary>
		/// <param name="digestAlgorithm">The digest algorithm</param>
		/// <param name="publicKey">The DSA public Key</param>
		internal DSASignatureCsp(
				DigestAlgorithm digestAlgorithm,
				DSAPublicKey publicKey
			) {
			this.digestAlgorithm = digestAlgorithm;
			this.hashAlgorithm = digestAlgorithm.GetCsp();
			this.csp = new DSACryptoServiceProvider();
			this.csp.ImportParameters(publicKey.DSAParameters);
			// A DSAPublicKey carries only P, Q, G and Y, so an instance built here can only
			// verify.
			this.canSign = false;
		}

		/// <summary>
		/// Initializes this DSASignatureCsp object using the passed CSP.
		/// </summary>
		/// <param name="digestAlgorithm">The digest algorithm</param>
		/// <param name="csp">The CSP, containing the DSA key</param>
		internal DSASignatureCsp(
				DigestAlgorithm digestAlgorithm,
				DSACryptoServiceProvider csp
			) {
			this.digestAlgorithm = digestAlgorithm;
			this.hashAlgorithm = digestAlgorithm.GetCsp();
			this.csp = csp;
			this.canSign = !csp.PublicOnly;
		}
		
		public bool CanSign {
			get { return canSign; }
		}
		
		public byte[] SignData(
				byte[] data
			) {
			return SignHash(hashAlgorithm.ComputeHash(data));
		}
		
		public byte[] SignData(
				Stream data
			) {
			return SignHash(hashAlgorithm.ComputeHash(data));
		}
		
		public byte[] SignData(
				byte[] data,
				int offset,
				int count
			) {
			return SignHash(this.hashAlgorithm.ComputeHash(data, offset, count));
		}
		
		/// <summary>
		/// The hash must already be a digestAlgorithm digest; the SignData overloads compute it
		/// before calling this.
		/// </summary>
		public byte[] SignHash(
				byte[] hash
			) {
			return csp.SignHash(hash, digestAlgorithm.Oid);
		}
		
		public bool VerifyData(
				byte[] data,
				byte[] signature
			) {
			return VerifyHash(this.hashAlgorithm.ComputeHash(data), signature);
		}
		
		public bool VerifyHash(
				byte[] hash,
				byte[] signature
			) {
			// As with SignHash, the hash must come from digestAlgorithm, because that algorithm's
			// OID is passed along with it.
			return csp.VerifyHash(hash, this.digestAlgorithm.Oid, signature);
		}
	}

}
