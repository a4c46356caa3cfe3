namespace Melsano.Signer.Api
{
    /// <summary>
	/// Define the <see cref="DocumentBatchAction.Type"/> field of a document batch action.
    /// </summary>

    public enum DocumentBatchActionTypes
    {
        /// <summary>
        /// Sign a document.
        /// </summary>
        Sign,

        /// <summary>
		/// Approve a document.
        /// </summary>
        Approve,

        /// <summary>
		/// Move a document.
        /// </summary>
        Move,

        /// <summary>
		/// Remove a document
        /// </summary>
        Delete,

        /// <summary>
		/// Refuse to sign a document
        /// </summary>
        Refuse,
        // Members the site uses that this version lacked (appended).
        ApprovalConcluded,
        ApproveRejection,
        Cancel,
        DocumentDeleted,
        Moved,
        Refused,
        Removed,
        Signature,
        SignatureConcluded,
        Signing
    }
}
