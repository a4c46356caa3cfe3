namespace Melsano.TelreTo.Api.Authentication
{
	/// <summary>
	/// Numbering starts at 1, so zero means no failure.
	/// </summary>
	public enum AuthenticationFailures
	{
		CertificateFailedValidation = 1,
		StaleSession = 2,
		NonceReused = 3
	}
}
