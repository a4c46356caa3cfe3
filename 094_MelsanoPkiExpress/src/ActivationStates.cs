#pragma warning disable 1591

namespace Melsano.PkiExpress
{
	/// <summary>
	/// The activation states.
	/// </summary>
	internal enum ActivationStates
	{
		/// <summary>
		/// The activation is active.
		/// </summary>
		Active = 1,

		/// <summary>
		/// Not activated.
		/// </summary>
		NotActive = 2,

		/// <summary>
		/// The activation is stale.
		/// </summary>
		Stale = 3
	}
}
