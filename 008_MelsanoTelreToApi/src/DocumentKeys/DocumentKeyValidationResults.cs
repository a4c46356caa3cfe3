namespace Melsano.TelreTo.Api.DocumentKeys
{
	/// <summary>
	/// Passed is 1, so zero means the key was not validated.
	/// </summary>
	public enum DocumentKeyValidationResults
	{
		Passed = 1,
		BadFormat = 2,
		NotFound = 3,
		AlreadyUsed = 4,

		// Names another version of the site gives the same results.
		Ok = Passed,
		InvalidKeyFormat = BadFormat,
		KeyNotAllocated = NotFound,
		KeyAlreadyInUse = AlreadyUsed,
	}
}
