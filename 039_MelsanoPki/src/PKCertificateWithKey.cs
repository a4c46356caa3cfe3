using System;

#if NET45

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

#else

using Melsano.Pki.DotNetCore;

#endif

namespace Melsano.Pki {
	/// <summary>
	/// Wraps a certificate and a private key and provides access to signing and
	/// decryption methods.
	/// </summary>
	public class PKCertificateWithKey {

		/// <summary>
		/// Construct a new instance of PKCertificateWithKey.
		/// </summary>
		/// <param name="certificate">The certificate</param>
		/// <param name="privateKey">The private key mathing the certificate</param>
		public PKCertificateWithKey(PKCertificate certificate, IPrivateKey privateKey) {
			Certificate = certificate;
			_privateKey = privateKey;
		}
		private PKCertificate _certificate;

		/// <summary>
		/// Gets the PKCertificate.
		/// </summary>
		public PKCertificate Certificate {
            get { return _certificate; }
			private set { _certificate = value; }
        }

		private X509Certificate2 _capiCertificate;
		internal X509Certificate2 CapiCertificate {
			get { return _capiCertificate; }
			set { _capiCertificate = value; }
		}

		private readonly IPrivateKey _privateKey;
		/// <summary>
		/// Gets the private key
		/// </summary>
		public IPrivateKey PrivateKey => _privateKey;

		/// <summary>
		/// Gets a <see cref="ISignatureCsp"/> capable of signing using the key associated with this wrapper.
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm to be used</param>
		/// <returns>A signer</returns>
		public ISignatureCsp GetSignatureCsp(SignatureAlgorithm signatureAlgorithm) {
			if (signatureAlgorithm.PKAlgorithm != Certificate.SubjectPKAlgorithm) {
				throw new InvalidOperationException("PKAlgorithm mismatch between certificate and signature algorithm");
			}

			return PrivateKey.GetSignatureCsp(signatureAlgorithm.DigestAlgorithm);
		}
		/// <summary>
		/// Gets a <see cref="ISignatureCsp"/> capable of signing using the key associated with this wrapper.
		/// </summary>
		/// <param name="digestAlgorithm">The digest algorithm to be used</param>
		/// <returns>A signer</returns>
		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return PrivateKey.GetSignatureCsp(digestAlgorithm);
		}

		/// <summary>
		/// Gets a <see cref="IEncryptionCsp"/> capable of message decryption using the key associated with this wrapper.
		/// </summary>
		/// <returns>A <see cref="IEncryptionCsp"/></returns>
		public IEncryptionCsp GetEncryptionCsp() {
			return PrivateKey.GetEncryptionCsp();
		}

		/// <summary>
		/// Signs the specified data using the specified digest algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">the algorithm to be used</param>
		/// <param name="buffer">the data to be signed</param>
		public byte[] SignData(DigestAlgorithm digestAlgorithm, byte[] buffer) {
			return GetSignatureCsp(digestAlgorithm).SignData(buffer);
		}

		/// <summary>
		/// Signs the specified hash with the specified digest algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">the algorithm to be used</param>
		/// <param name="hash">the data to be signed</param>
		public byte[] SignHash(DigestAlgorithm digestAlgorithm, byte[] hash) {
			return GetSignatureCsp(digestAlgorithm).SignHash(hash);
		}

		/// <summary>
		/// Verifies the specified signature on the specified data using the specified digest algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">the algorithm to be used</param>
		/// <param name="dataSigned">the original data</param>
		/// <param name="signature">the signature to verify</param>
		/// <returns>True if the signature has been successfully verified.</returns>
		public bool VerifyData(DigestAlgorithm digestAlgorithm, byte[] dataSigned, byte[] signature) {
			return GetSignatureCsp(digestAlgorithm).VerifyData(dataSigned, signature);
		}

		/// <summary>
		/// Verifies the specified signature on the specified hash using the specified digest algorithm.
		/// </summary>
		/// <param name="digestAlgorithm">the algorithm to be used</param>
		/// <param name="hashSigned">the original hash</param>
		/// <param name="signature">the signature to verify</param>
		/// <returns>True if the signature has been successfully verified.</returns>
		public bool VerifyHash(DigestAlgorithm digestAlgorithm, byte[] hashSigned, byte[] signature) {
			return GetSignatureCsp(digestAlgorithm).VerifyHash(hashSigned, signature);
		}

		/// <summary>
		/// Signs the specified data using the specified signature algorithm.
		/// </summary>
		/// <param name="signatureAlgorithm">the algorithm to be used</param>
		/// <param name="buffer">the data to be signed</param>
		public byte[] SignData(SignatureAlgorithm signatureAlgorithm, byte[] buffer) {
			return GetSignatureCsp(signatureAlgorithm).SignData(buffer);
		}

		/// <summary>
		/// Signs the specified hash with the specified signature algorithm.
		/// </summary>
		/// <param name="signatureAlgorithm">the algorithm to be used</param>
		/// <param name="hash">the data to be signed</param>
		public byte[] SignHash(SignatureAlgorithm signatureAlgorithm, byte[] hash) {
			return GetSignatureCsp(signatureAlgorithm).SignHash(hash);
		}

		/// <summary>
		/// Verifies the specified signature on the specified data using the specified signature algorithm.
		/// </summary>
		/// <param name="signatureAlgorithm">the algorithm to be used</param>
		/// <param name="dataSigned">the original data</param>
		/// <param name="signature">the signature to verify</param>
		/// <returns>True if the signature has been successfully verified.</returns>
		public bool VerifyData(SignatureAlgorithm signatureAlgorithm, byte[] dataSigned, byte[] signature) {
			return GetSignatureCsp(signatureAlgorithm).VerifyData(dataSigned, signature);
		}

		/// <summary>
		/// Verifies the specified signature on the specified hash using the specified signature algorithm.
		/// </summary>
		/// <param name="signatureAlgorithm">the algorithm to be used</param>
		/// <param name="hashSigned">the original hash</param>
		/// <param name="signature">the signature to verify</param>
		/// <returns>True if the signature has been successfully verified.</returns>
		public bool VerifyHash(SignatureAlgorithm signatureAlgorithm, byte[] hashSigned, byte[] signature) {
			return GetSignatureCsp(signatureAlgorithm).VerifyHash(hashSigned, signature);
		}
	}
}
