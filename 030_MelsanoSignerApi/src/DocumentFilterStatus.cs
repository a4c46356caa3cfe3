namespace Melsano.Signer.Api
{
	/// <summary>
	/// Specifies the filter type for document actions status.
	/// </summary>
	public enum DocumentFilterStatus
	{
		/// <summary>
		/// Only documents awaiting signatures or objected.
		/// </summary>
		PendingOrRefused,
		/// <summary>
		/// Only documents that are finalized.
		/// </summary>
		Concluded,
		/// <summary>
		/// Only documents that were canceled or expired.
		/// </summary>
		CanceledOrExpired,
		/// <summary>
		/// Only documents awaiting for signatures or approve.
		/// </summary>
		Pending,
		/// <summary>
		/// Only documents that were refused to sign (objection).
		/// </summary>
		Refused,
		/// <summary>
		/// Only documents that were canceled.
		/// </summary>
		Canceled,
		/// <summary>
		/// Only documents that expired.
		/// </summary>
		Expired,
		/// <summary>
		/// Only documents with paused action.
		/// </summary>
		Paused,
        /// <summary>
		/// Only documents waiting for signature or approval, that are not paused.
        /// </summary>
        PendingExcludingPaused,
		Attention
		// Members the site uses that this version lacked (appended).
	}
}
