namespace Melsano.TelreTo.Api.SignatureSessions
{
	/// <summary>
	/// Numbering starts at 1, so zero means no failure.
	/// </summary>
	public enum UploadCertificateFailures
	{
		ValidationFailed = 1,
		UnfulfilledRequirement = 2,
		NoSuitableAttributeCertificateAvailable = 3,

		// Names another version of the site gives the same failures.
		RequirementNotMet = UnfulfilledRequirement,
		NoAttrCertAvailable = NoSuitableAttributeCertificateAvailable,
	}
}
