namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Pending is 1, so 0 is not a member; members after Started are numbered implicitly.
    /// </summary>
    public enum BioSessionStatus
    {
        Pending = 1,
        /// <summary>
        /// Started is 2, Success 3, Failed 4, Expired 5.
        /// </summary>
        Started,
        /// <summary>
        /// The operation completed sucessfully.
        /// </summary>
        Success,
        /// <summary>
        /// The operation failed.
        /// </summary>
        Failed,
        /// <summary>
        /// The operation was not completed in BioSettings.SessionTimeoutMinutes, after which the code will expire.
        /// </summary>
        Expired,
        // Names the site's services use for the states above.
        Created = Pending,
        InProgress = Started,
        Succeeded = Success,
	}
}
