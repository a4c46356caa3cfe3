namespace Melsano.TelreTo.Api.SignatureInspection
{
	/// <summary>
	/// Numbering starts at 1, so zero means no failure.
	/// </summary>
	public enum InspectSignatureFailures
	{
		DataFileRequired = 1
	}
}
