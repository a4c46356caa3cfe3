namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so zero means no root role.
	/// </summary>
	public enum RootRoles
	{
		Owner = 1,
		Contributor = 2,
		Reader = 3,
		// Names another version of the site gives the same roles.
		Admin = Owner,
		Manager = Contributor,
		Cashier = Reader,
	}
}
