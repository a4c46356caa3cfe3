namespace Melsano.TelreTo.Api.SignatureSessions
{
	/// <summary>
	/// Numbering starts at 1, so zero means no requirement type.
	/// </summary>
	public enum CertificateRequirementTypes
	{
		CryptoDevice = 1,
		Cpf = 2,

		// Name another version of the site gives it.
		MatchesCpf = Cpf,
	}
}
