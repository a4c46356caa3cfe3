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
		Monitor = 4
	}
}
