namespace Melsano.WebPKI.API
{
	/// <summary>
	/// CryptoAPI asymmetric key pair numbers.
	/// </summary>
	public enum CapiKeyNumbers
	{
		/// <summary>
		/// Matches CryptoAPI AT_SIGNATURE, so the explicit value must stay 2.
		/// </summary>
		Signature = 2
	}
}
