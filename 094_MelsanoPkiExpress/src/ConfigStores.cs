#pragma warning disable 1591

namespace Melsano.PkiExpress
{
	/// <summary>
	/// Stores where a config value can be stored into.
	/// </summary>
	internal enum ConfigStores
	{
		/// <summary>
		/// Configuration set on the machine level. Shared between all users.
		/// </summary>
		Machine = 1,

		/// <summary>
		/// Configuration set on the user level. Specific to this user only.
		/// </summary>
		User = 2
	}
}
