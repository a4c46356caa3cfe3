using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Melsano.Pki {
	/// <summary>
	/// An implementation of RSACryptoServiceProvider that uses one of our
	/// proprietary CSPs for operations that need the private key.
	/// </summary>
	internal class PkiRSACryptoServiceProvider : RSA, IRSACryptoServiceProvider {

		/// <summary>An X509 certificate (with a public key for RSA)</summary>
		private PKCertificate certificate;

		/// <summary>The digest algorithm to be used with this object</summary>
		private DigestAlgorithm digestAlgorithm;

		/// <summary>The signature CSP to be used for hash signatures (or null if operations on this RSA object will always be public-key-only operations)</summary>
		private ISignatureCsp signatureCsp;

		/// <summary>The RSA public key, parsed from <see cref="certificate"/></summary>
		private RSAPublicKey rsaPublicKey;

		/// <summary>
		/// Hashes for which a precomputed hash signature can be found<br/>
		/// Key = hash<br/>
		/// Value = hash signature
		/// </summary>
		private Dictionary<string, byte[]> hashSignatures;


		/// <summary>
		/// Creates an instance of this class from a certificate and a digest algorithm.
		/// <para/>
		/// This constructor will provide only the public-key operations. Other methods
		/// can be used to support also operations requiring the private key.
		/// </summary>
		/// <param name="certificate">the certificate (which must use RSA)</param>
		/// <param name="digestAlgorithm">the digest algorithm</param>
		/// <param name="signatureCsp">the signature CSP for hash signatures or null if signatures will not be used with this object</param>
		public PkiRSACryptoServiceProvider(PKCertificate certificate, DigestAlgorithm digestAlgorithm, ISignatureCsp signatureCsp = null) {
			// Checked before any field is assigned, so a non-RSA certificate never yields a partly
			// built object. The cast below relies on this check.
			if (!(certificate.SubjectPublicKey is RSAPublicKey)) {
				throw new ArgumentException("Must be an RSA certificate");
			}

			this.certificate = certificate;
			this.digestAlgorithm = digestAlgorithm;
			this.rsaPublicKey = (RSAPublicKey)certificate.SubjectPublicKey;
			this.signatureCsp = signatureCsp;

			// Starts empty. Without a signature CSP, signing succeeds only for hashes added
			// through AddPrecomputedHashSignature.
			this.hashSignatures = new Dictionary<string, byte[]>();
		}

		/// <summary>
		/// Creates an instance of this class from a certificate and a digest algorithm,
		/// which supports all operations, both public and private.
		/// </summary>
		/// <param name="certificate">the certificate (which must use RSA) AND the corresponding private key</param>
		/// <param name="signatureAlgorithm">the signature algorithm (since our RSA algorithms will be for signature, this can be only PkiRSA signature algorithms, i.e. RSA + PKCS#1 v1.5 + EMSA(digestAlgorithm))</param>
		public PkiRSACryptoServiceProvider(PKCertificateWithKey certificate, SignatureAlgorithm signatureAlgorithm) :
			this(certificate.Certificate, signatureAlgorithm.DigestAlgorithm, certificate.GetSignatureCsp(signatureAlgorithm)) {
		}

		/// <summary>
		/// Creates an instance of this class from a certificate and a digest algorithm,
		/// which supports all operations, both public and private.
		/// </summary>
		/// <param name="certificate">the certificate (which must use RSA) AND the corresponding private key</param>
		/// <param name="digestAlgorithm">the digest algorithm</param>
		public PkiRSACryptoServiceProvider(PKCertificateWithKey certificate, DigestAlgorithm digestAlgorithm) : this(certificate.Certificate, digestAlgorithm, certificate.GetSignatureCsp(digestAlgorithm)) {
		}


		/// <summary>
		/// Add a precomputed hash and the corresponding signature to this instance.
		/// </summary>
		/// <param name="hash">the hash</param>
		/// <param name="hashSignature">the signature for the hash</param>
		public void AddPrecomputedHashSignature(byte[] hash, byte[] hashSignature) {
			// Keyed by Base64 text because byte arrays compare by reference as dictionary keys.
			// Adding the same hash again replaces the earlier signature.
			hashSignatures[Convert.ToBase64String(hash)] = hashSignature;
		}


		public override byte[] DecryptValue(byte[] rgb) {
			throw new NotImplementedException();
		}


		public override byte[] EncryptValue(byte[] rgb) {
			throw new NotImplementedException();
		}


		public override RSAParameters ExportParameters(bool includePrivateParameters) {
			if (includePrivateParameters) {
				// not supported
				throw new NotSupportedException();
			}
			// Only the public parameters parsed from the certificate are ever exported.
			return rsaPublicKey.RSAParameters;
		}


		public override void ImportParameters(RSAParameters parameters) {
			throw new NotImplementedException();
		}


		/// <summary>
		/// The hash name and padding are ignored. Verification always uses the digest algorithm
		/// given at construction.
		/// </summary>
		public override byte[] SignHash(byte[] rgbHash, HashAlgorithmName hashAlgorithmName, RSASignaturePadding padding) {
			return commonSignHash(rgbHash);
		}

		/// <summary>
		/// The string argument is ignored, as in the overload above.
		/// </summary>
		public byte[] SignHash(byte[] rgbHash, string str) {
			return commonSignHash(rgbHash);
		}

		/// <summary>
		/// When a CSP is present it always signs, and precomputed signatures are never consulted.
		/// Without a CSP, an unknown hash throws instead of returning null.
		/// </summary>
		private byte[] commonSignHash(byte[] rgbHash) {
			byte[] hashSignature;
			if (signatureCsp != null) {
				// do the hash signature ourselves
				hashSignature = signatureCsp.SignHash(rgbHash);
			} else {
				// the signature must have been precomputed with AddPrecomputedHashSignature
				if (!hashSignatures.TryGetValue(Convert.ToBase64String(rgbHash), out hashSignature)) {
					throw new HashSignatureResultNotSet(rgbHash);
				}
			}

			// make sure the signature verify with our certificate (do not trust that the signature CSP or the library is not adulterated)
			if (!rsaPublicKey.GetSignatureCsp(digestAlgorithm).VerifyHash(rgbHash, hashSignature)) {
				throw new Exception("The hash signature didn't verify!");
			}

			return hashSignature;
		}


		/// <summary>
		/// The key size is fixed by the certificate's public key, which is why the setter throws.
		/// </summary>
		public override int KeySize {
			get {
				return rsaPublicKey.KeySize;
			}
			set {
				throw new NotSupportedException();
			}
		}


		public override string SignatureAlgorithm {
			get {
				throw new NotImplementedException();
			}
		}


		public override string KeyExchangeAlgorithm {
			get {
				throw new NotImplementedException();
			}
		}
	}
}
