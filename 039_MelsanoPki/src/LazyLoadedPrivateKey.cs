using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki {
	/// <summary>
	/// This class allows one to use a certificate private key without necessarily decoding it if the developer does not use it.
	/// </summary>
	internal class LazyLoadedPrivateKey : IPrivateKey {

		private readonly X509Certificate2 _X509Certificate;

		private PrivateKey _PrivateKey;

		/// <summary>
		/// Creates a LazyLoadedPrivateKey from an existing certificate in Windows Store.
		/// </summary>
		/// <param name="x509Certificate">The X509Certificate present in the Windows Store</param>
		public LazyLoadedPrivateKey(X509Certificate2 x509Certificate) {
			_X509Certificate = x509Certificate;
		}

		/// <summary>
		/// Gets the private key from the certificate, but loads it only when needed.
		/// </summary>
		protected PrivateKey PrivateKey {
			get {
				// The key is loaded on first use and then kept. A load failure throws from every
				// access, because nothing is cached on failure.
				if (_PrivateKey == null)
					_PrivateKey = getPrivateKey(_X509Certificate);
				return _PrivateKey;
			}
		}

		/// <summary>
		/// Gets the signature CSP for this certificate private key.
		/// </summary>
		/// <param name="digestAlgorithm">The digest algorithm to use</param>
		/// <returns>The SignatureCsp for this private key</returns>
		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			return PrivateKey.GetSignatureCsp(digestAlgorithm);
		}

		/// <summary>
		/// Gets the encryption CSP for this certificate private key.
		/// </summary>
		/// <returns>The EncryptionCsp for this private key</returns>
		public IEncryptionCsp GetEncryptionCsp() {
			return PrivateKey.GetEncryptionCsp();
		}

		/// <summary>
		/// Gets the private key from a X509Certificate2.
		/// </summary>
		/// <param name="cert">The X509Certificate2</param>
		/// <returns>The PrivateKey of the certificate</returns>
		private static PrivateKey getPrivateKey(X509Certificate2 cert) {
			AsymmetricAlgorithm par = null;
			
			// accumulate exceptions in a list to help debugging
			List<Exception> exs = new List<Exception>();

			// first try to get the key from the certificate itself
			try {
				// The legacy PrivateKey property throws for key types it cannot handle, which is
				// why the RSA-specific accessor is tried next.
				par = cert.PrivateKey;
			} catch (NotSupportedException e) {
				exs.Add(e);
			} catch (CryptographicException e) {
				exs.Add(e);
			}

			// if the private key is null, try to get as RSAPrivateKey first
			if (par == null) {
				try {
					par = cert.GetRSAPrivateKey();
				} catch (NotSupportedException e) {
					exs.Add(e);
				} catch (CryptographicException e) {
					exs.Add(e);
				}
			}

			// check if there is a private key available for the certificate
			if (par == null) {
				// Collected failures from both attempts are kept as the inner AggregateException.
				// It is empty when both calls simply returned null.
				throw new Exception(t.A(1625919659) /* "You don't have permission to use the private key of the certificate or it's unavailable." */, new AggregateException(exs));
			}

			// create instance and return
			return PrivateKey.GetInstance(par);
		}
	}
}
