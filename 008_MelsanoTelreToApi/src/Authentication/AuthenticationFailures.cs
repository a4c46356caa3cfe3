namespace Melsano.TelreTo.Api.Authentication
{
	/// <summary>
	/// Numbering starts at 1, so zero means no failure.
	/// </summary>
	public enum AuthenticationFailures
	{
		CertificateFailedValidation = 1,
		StaleSession = 2,
		NonceReused = 3,

		// Names another version of the site gives the same failures.
		InvalidCertificate = CertificateFailedValidation,
		Expired = StaleSession,
		NonceAlreadyUsed = NonceReused,
	}
}
