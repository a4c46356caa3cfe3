namespace Melsano.WebPKI.API
{
	/// <summary>
	/// Provider types.
	/// </summary>
	public enum CapiProviderTypes
	{
		/// <summary>
		/// Explicit value mirrors the CryptoAPI provider type; keep it unchanged.
		/// </summary>
		PROV_RSA_AES=24
	}
}
