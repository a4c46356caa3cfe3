using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki {

	/// <summary>
	/// Melsano.Pki implementation of IPrivateKey, that relies in the CAPI interface (crypt32.dll)
	/// to read the private key.
	/// </summary>
	internal class CapiKey : IPrivateKey {

		private AsymmetricAlgorithm asymAlgorithm;
		private X509Certificate2 cert;
		private List<string> localCspNames = new List<string>();
		private bool initialized;

		public CapiKey(X509Certificate2 cert) {
			this.cert = cert;
			this.initialized = false;
		}

		public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
			initialize();

			// Only CSP-backed RSA keys can sign; any other key type is rejected.
			if(asymAlgorithm is RSACryptoServiceProvider) {
				return new RSASignatureCsp(digestAlgorithm, (RSACryptoServiceProvider)asymAlgorithm);
			}
			throw new NotSupportedException();
		}

		public IEncryptionCsp GetEncryptionCsp() {
			initialize();

			if(asymAlgorithm is RSACryptoServiceProvider) {
				return new LegacyRSAEncryptionCsp((RSACryptoServiceProvider)asymAlgorithm);
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Initializes the implementation. This routine will copy the private key to
		/// a key usable anytime.
		/// </summary>
		/// <remarks>
		/// When using 2048+ bit keys with smart cards in the Microsoft CSP (npdrmpvd.dll),
		/// reading the private key will work well for the first use. After the second use,
		/// though, Windows will return a private key that throws exceptions on its use, with
		/// "Key does not exist" on an unlocked smart card or "Smart card has been removed" on
		/// a locked smart card.
		///
		/// It seems that Windows creates a new handle to the key container upon every request
		/// from a web site that uses our control, and starting from the second request it
		/// will get an stale handle that does not allow the use of the key container.
		/// </remarks>
		private void initialize() {
			if(initialized) {
				return;
			}
			// Each read of PrivateKey can return a new key object, so the result is read once and
			// kept for later signatures.
			asymAlgorithm = cert.PrivateKey;
			if(asymAlgorithm == null) {
				throw new Exception("Could not get private key through PrivateKey property.");
			}
			try {
				if(asymAlgorithm is RSACryptoServiceProvider) {
					RSACryptoServiceProvider keyPair = (RSACryptoServiceProvider)asymAlgorithm;

					CspKeyContainerInfo cspParams = keyPair.CspKeyContainerInfo;
					Logger.Trace("Signing certificate CSP name: {0}", cspParams.ProviderName);
					if(localCspNames.Contains(cspParams.ProviderName)) {
						Logger.Trace("Found local CSP: {0}", cspParams.ProviderName);
						// Only the public part is exported; it serves as a fingerprint to confirm
						// that the reopened container holds the same key pair.
						byte[] cspParamsBlob = keyPair.ExportCspBlob(false);
						try {
							// Reopening by container name and key number gives a fresh handle to
							// the stored key. PersistKeyInCsp keeps the container from being
							// deleted when this object is disposed.
							RSACryptoServiceProvider keyPairNew = new RSACryptoServiceProvider(
								new CspParameters {
									KeyContainerName = cspParams.KeyContainerName,
									KeyNumber = (int)cspParams.KeyNumber,
								}
							) { PersistKeyInCsp = true };
							if(!InternalUtil.ByteArraySequenceEqual(keyPairNew.ExportCspBlob(false), cspParamsBlob)) {
								throw new Exception("Failed verifying the integrity of the private key");
							}
							asymAlgorithm = keyPairNew;
							Logger.Trace("Duplicated local CSP: {0}", keyPairNew.CspKeyContainerInfo.ProviderName);
						} catch(CryptographicException ex) {
							// The certificate's original key stays in use; a mismatch throws a
							// plain Exception, which is not caught here.
							Logger.Error("Could not complete caching key: " + ex);
						}
					}
				}
			} finally {
				// Set even when an exception escapes, so a failed initialization is never retried
				// and later calls reuse whatever key was read.
				this.initialized = true;
			}
		}
	}
}
