using System;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Pki.Stores;
using Melsano.Pki.Util;
using Melsano.Pki.Util.Licensing;

namespace Melsano.Pki {

	/// <summary>
	/// Implements a certificate authentication procedure.
	/// <para />
	/// This procedure allows the client to indicate the certificate it
	/// intends to use and allows the server to create a nonce and verify that
	/// the client has access to the certificate's private key.
	/// <para />
	/// The server should create a nonce with <see cref="Start"/> and send it
	/// to the client.
	/// <para />
	/// The client should sign the nonce with the private key
	/// corresponding to the intended certificate, using the
	/// <see cref="DigestAlgorithm" /> digest algorithm.
	/// <para />
	/// Once this response has been received by the server, it can check that
	/// the nonce corresponds to a stored nonce, verify the signature with the
	/// certificate's public key and validate the certificate. All these functions are
	/// performed by <see cref="Complete(byte[], byte[], byte[], ITrustArbitrator, out PKCertificate)"/> or their async counterparts.
	/// </summary>
	public class PKCertificateAuthentication {

		/// <summary>
		/// The digest algorithm which should be used by the client (and server) when signing
		/// </summary>
		public static readonly DigestAlgorithm DigestAlgorithm = DigestAlgorithm.SHA256;

		private readonly INonceStore _store;
		private readonly IAsyncNonceStore _asyncStore;

		private PKCertificateAuthentication() {
			LicenseManager.Check(Features.CertAuth);
		}

		/// <summary>
		/// Shortcut for creating a PKCertificateAuthentication object linked to a <see cref="INonceStore"/>.
		/// </summary>
		/// <param name="store">The nonce store to be used</param>
		public PKCertificateAuthentication(INonceStore store) : this() {
			_store = store;
		}

		/// <summary>
		/// Shortcut for creating a PKCertificateAuthentication object linked to a <see cref="IAsyncNonceStore"/>.
		/// </summary>
		/// <param name="asyncStore">The nonce store to be used</param>
		public PKCertificateAuthentication(IAsyncNonceStore asyncStore) : this() {
			_asyncStore = asyncStore;
		}

		#region Synchronous API

		/// <summary>
		/// Starts a new authentication, returning the nonce that needs to be sent
		/// to the client for signature.
		/// <para />
		/// This function requires a constructor with a <see cref="INonceStore" />.
		/// </summary>
		/// <returns>Nonce bytes</returns>
		public byte[] Start() {
			if (_store == null) {
				throw new InvalidOperationException(Strings.PKCertificateAuthentication.ExpectedInstanceWithStore);
			}

			// The nonce is the 16 bytes of a fresh GUID. It is stored before it is returned, so a
			// nonce the client gets is always one that Complete can find.
			var guid = Guid.NewGuid();
			var nonce = guid.ToByteArray();
			_store.Store(nonce);

			return nonce;
		}

		/// <summary>
		/// Completes the client authentication procedure by taking the nonce, the signature and the
		/// certificate containing the public key, verifying the nonce validity (comparing to
		/// known valid nonces), the signature and the certificate.
		/// <para />
		/// This function requires a constructor with a <see cref="INonceStore" />.
		/// </summary>
		///
		/// <param name="nonce">Nonce which was originaly sent to the client</param>
		/// <param name="encodedCertificate">The encoded certificate</param>
		/// <param name="signature">Signature</param>
		/// <param name="trustArbitrator">Objects which determines if a root is trusted enough to validate
		/// certificates</param>
		/// <param name="certificate">The authentication certificate, decoded, or null if the
		/// certificate could not be decoded.</param>
		/// <returns>The results of validation, holding any validation errors that occurred</returns>
		public ValidationResults Complete(
			byte[] nonce, byte[] encodedCertificate, byte[] signature,
			ITrustArbitrator trustArbitrator, out PKCertificate certificate) {
			return Complete(
				nonce, encodedCertificate, signature,
				new CertificateValidationOptions(trustArbitrator), out certificate);
		}

		public Task<PKCertificateAuthenticationResult> CompleteAsync(
			byte[] nonce, byte[] encodedCertificate, byte[] signature,
			ITrustArbitrator trustArbitrator, CancellationToken cancellationToken = default(CancellationToken)) {
			return CompleteAsync(
				nonce, encodedCertificate, signature,
				new CertificateValidationOptions(trustArbitrator), cancellationToken);
		}

		/// <summary>
		/// Completes the client authentication procedure by taking the nonce, the signature and the
		/// certificate containing the public key, verifying the nonce validity (comparing to
		/// known valid nonces), the signature and the certificate.
		/// <para />
		/// This function requires a constructor with a <see cref="INonceStore" />.
		/// </summary>
		///
		/// <param name="nonce">Nonce which was originaly sent to the client</param>
		/// <param name="encodedCertificate">The encoded certificate</param>
		/// <param name="signature">Signature</param>
		/// <param name="certificateValidationOptions">Certificate validation options</param>
		/// <param name="certificate">The authentication certificate, decoded, or null if the
		/// certificate could not be decoded.</param>
		/// <returns>The results of validation, holding any validation errors that occurred</returns>
		public ValidationResults Complete(
			byte[] nonce, byte[] encodedCertificate, byte[] signature,
			CertificateValidationOptions certificateValidationOptions, out PKCertificate certificate) {
			if (_store == null) {
				throw new InvalidOperationException(Strings.PKCertificateAuthentication.ExpectedInstanceWithStore);
			}

			// The shared path runs with RunOption.Sync and is forced to finish here. It then only
			// uses _store, which was checked just above.
			var authResult = completeAsync(
				nonce, encodedCertificate, signature, certificateValidationOptions,
				RunOption.Sync).EnsureCompleted();
			certificate = authResult.Certificate;
			return authResult.ValidationResults;
		}

		public async Task<PKCertificateAuthenticationResult> CompleteAsync(
			byte[] nonce, byte[] encodedCertificate, byte[] signature,
			CertificateValidationOptions certificateValidationOptions,
			CancellationToken cancellationToken = default(CancellationToken)) {
			// With no async store, this falls back to the sync Complete. That still throws if the
			// instance has no sync store either.
			if (_asyncStore == null) {
				// fallback: use sync version
				await Task.Yield();
				PKCertificate certificate;
				var validationResults = Complete(nonce, encodedCertificate, signature, certificateValidationOptions, out certificate);
				return new PKCertificateAuthenticationResult(validationResults, certificate);
			}

			// With RunOption.Async the shared path only uses _asyncStore. Its null check above
			// guards that path.
			return await completeAsync(
				nonce, encodedCertificate, signature, certificateValidationOptions,
				RunOption.Async(cancellationToken)).ConfigureAwait(false);
		}

		#endregion Synchronous API

		#region Async API

		/// <summary>
		/// Async version of <see cref="Start"/>
		/// </summary>
		/// <param name="cancellationToken">Cancellation token</param>
		public async Task<byte[]> StartAsync(CancellationToken cancellationToken = default(CancellationToken)) {
			// This fallback uses Start, which throws when the instance has no sync store either.
			if (_asyncStore == null) {
				// fallback: use sync version
				await Task.Yield();
				return Start();
			}

			var guid = Guid.NewGuid();
			var nonce = guid.ToByteArray();
			await _asyncStore.StoreAsync(nonce, cancellationToken);

			return nonce;
		}

		private async Task<PKCertificateAuthenticationResult> completeAsync(
			byte[] nonce, byte[] encodedCertificate, byte[] signature,
			CertificateValidationOptions certificateValidationOptions,
			RunOption runOption) {
			// The steps run in a fixed order: decode, then nonce, then signature, then certificate
			// validation. The first failure returns at once, and later checks do not run.
			PKCertificate certificate = null;
			var errors = new ValidationResults();
			try {
				// The certificate is decoded without loading its chain. A decode failure returns
				// before the nonce is consumed, so a malformed request leaves the nonce in the
				// store.
				certificate = PKCertificate.Decode(encodedCertificate);
			} catch (Exception err) {
				Logger.Warning(err, Strings.PKCertificateAuthentication.CouldNotDecodeCertificate);
				errors.AddError(new ValidationItem(ValidationItemTypes.DecodeError));
				return new PKCertificateAuthenticationResult(errors);
			}

			// The nonce is removed as it is checked, so each nonce passes at most once. A replay
			// with the same nonce then fails here.
			bool nonceValid;
			if (runOption.IsAsync) {
				nonceValid = await _asyncStore.CheckAndRemoveAsync(nonce, runOption.CancellationToken);
			} else {
				nonceValid = _store.CheckAndRemove(nonce);
			}
			if (nonceValid) {
				errors.AddPassedCheck(Language.GetString(CertificateAuthenticationMessageKeys.NonceValid));
			} else {
				// A bad nonce returns the decoded certificate but skips the signature check, so
				// nothing is verified for unknown nonces.
				errors.AddError(new ValidationItem(
					ValidationItemTypes.SignatureAlgorithmValidationFailed,
					Language.GetString(CertificateAuthenticationMessageKeys.NonceInvalid)));
				return new PKCertificateAuthenticationResult(errors, certificate);
			}

			// The signature must cover the raw nonce bytes, hashed with SHA-256. A client that
			// signs any other encoding, such as Base64 text, fails here.
			if (certificate.GetSignatureCsp(PKCertificateAuthentication.DigestAlgorithm).VerifyData(nonce, signature)) {
				errors.AddPassedCheck(Language.GetString(CertificateAuthenticationMessageKeys.NonceSignatureValid));
			} else {
				Logger.Warning("Nonce signature validation failed");
				errors.AddError(new ValidationItem(
					ValidationItemTypes.SignatureAlgorithmValidationFailed,
					Language.GetString(CertificateAuthenticationMessageKeys.NonceSignatureInvalid)));
				return new PKCertificateAuthenticationResult(errors, certificate);
			}

			// The certificate is validated only after the key holder is proven, and its result is
			// nested in the item. Unlike the steps above, a failure here still returns the
			// certificate.
			var certResult = certificate.Validate(certificateValidationOptions);
			if (certResult.IsValid) {
				errors.AddPassedCheck(new ValidationItem(
					ValidationItemTypes.Success, certResult,
					Language.GetString(CertificateAuthenticationMessageKeys.CertificateValid)));
			} else {
				errors.AddError(new ValidationItem(
					ValidationItemTypes.CertificateValidationFailed, certResult,
					Language.GetString(CertificateAuthenticationMessageKeys.CertificateInvalid)));
			}

			return new PKCertificateAuthenticationResult(errors, certificate);
		}

		#endregion Async API
	}

}
