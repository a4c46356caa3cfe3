#if NET45

using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif

namespace Melsano.Pki {
	public partial class PKCertificate : Certificate {
		/// <summary>
		/// Gets a <see cref="ISignatureCsp"/> capable of signature verification on the public key .
		/// </summary>
		/// <param name="digestAlgorithm">The digest algorithm</param>
		/// <returns>A signature verifier</returns>
		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return SubjectPKAlgorithm.GetSignatureAlgorithm(digestAlgorithm).GetCsp(SubjectPublicKey);
		}

		/// <summary>
		/// Gets a <see cref="ISignatureCsp"/> capable of signature verification on the public key .
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm </param>
		/// <returns>A signature verifier</returns>
		public ISignatureCsp GetSignatureCsp(SignatureAlgorithm signatureAlgorithm) {
			return signatureAlgorithm.GetCsp(SubjectPublicKey);
		}
	}
}
