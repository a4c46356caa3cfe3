namespace Melsano.TelreTo.Api.SignatureInspection
{
	/// <summary>
	/// Numbering starts at 1, so zero means no failure.
	/// </summary>
	public enum InspectSignatureFailures
	{
		DataFileRequired = 1,

		// Names another version of the site gives it: a detached signature opened without its
		// data or their digest (the response names the digest algorithm it needs).
		RequiresDataFileOrHashes = DataFileRequired,
		NeedDataHash = DataFileRequired,
	}
}
