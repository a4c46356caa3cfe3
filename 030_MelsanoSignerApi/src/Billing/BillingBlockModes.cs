namespace Melsano.Signer.Api
{
	/// <summary>
	/// How a subscription is blocked when its billing is due (stored by code on the subscription).
	/// </summary>
	public enum BillingBlockModes
	{
		/// <summary>
		/// Nothing is blocked (the default; no caller blocks by mode).
		/// </summary>
		None
	}
}
