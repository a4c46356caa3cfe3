namespace Melsano.Signer.Api
{
	/// <summary>
	/// Specifies the kind of document restoration.
	/// </summary>
	public enum DocumentRestorationTypes
	{
		/// <summary>
		/// The content file itself will be restored.
		/// </summary>
		Document,
		/// <summary>
		/// The document status will be reset.
		/// </summary>
		Status,
		// Members the site uses that this version lacked (appended).
		CanceledOrExpired,
		Simple
	}
}
