namespace Melsano.Pki {
	/// <summary>
	/// Represents the result of a certificate authentication.
	/// </summary>
	public class PKCertificateAuthenticationResult {

		/// <summary>
		/// Both values are fixed at construction. The certificate is null when decoding failed, and
		/// may be set even when validation reports errors.
		/// </summary>
		private readonly ValidationResults _validationResults;
		private readonly PKCertificate _certificate;

		/// <summary>
		/// Constructs a new instance of PKCertificateAuthenticationResult.
		/// </summary>
		/// <param name="validationResults">The validation result</param>
		/// <param name="certificate">The certificate, if successfully decoded</param>
		public PKCertificateAuthenticationResult(ValidationResults validationResults, PKCertificate certificate = null) {
			// The results are kept as given, without a copy or a null check.
			_validationResults = validationResults;
			_certificate = certificate;
		}

		public ValidationResults ValidationResults => _validationResults;

		public PKCertificate Certificate => _certificate;
	}
}
