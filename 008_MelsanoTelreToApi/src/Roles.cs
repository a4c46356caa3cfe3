namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so zero means no role.
	/// </summary>
	public enum Roles
	{
		Admin = 1,
		Manager = 2,
		Worker = 3,
		Monitor = 4,
		// Roles of another version of the site: a read-only member is the monitor, the others are
		// new.
		Viewer = Monitor,
		Cashier = 5,
		CredentialManager = 6,
		CredentialRequester = 7,
	}
}
