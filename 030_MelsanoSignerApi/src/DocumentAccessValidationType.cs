namespace Melsano.Signer.Api
{
    /// <summary>
	/// Defines the document access validation type.
    /// </summary>
    public enum DocumentAccessValidationType
    {
        /// <summary>
		/// Validation by identifier code.
        /// </summary>
        [DataAnnotations.Code("UIDN")]
        UserIdentifier = 1,

        /// <summary>
		/// Validation by login code.
        /// </summary>
        [DataAnnotations.Code("LOGN")]
        Login = 2,

        /// <summary>
		/// Validation by organization processes.
        /// </summary>
        [DataAnnotations.Code("PORG")]
        ParticipateInOrganization = 3,

        /// <summary>
		/// Validation by accessing the document.
        /// </summary>
        [DataAnnotations.Code("DACS")]
        HasAccessToDocument = 4,

        /// <summary>
        /// No challenge, it will authenticate the user in some way or attempt to do so.
        /// For anonymous users will be validated by email.
        /// If the secure mode is on, the authenticated user still can open it after the forgot password link was sent.
        /// </summary>
        [DataAnnotations.Code("NONE")]
        None = 5,

        [DataAnnotations.Code("SEVC")]
        SendEmailVerificationCode = 6,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("IDE")]
        Identifier,
        [Melsano.DataAnnotations.Code("PIS")]
        ParticipateInSubscription
    }
}
