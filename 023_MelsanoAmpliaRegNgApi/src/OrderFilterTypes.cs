namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Starts at 0, so an unset filter means ConfirmationQueue rather than no filter. The first
    /// three members narrow the same queue by deadline.
    /// </summary>
    public enum OrderFilterTypes
    {
        /// <summary>
        /// Gets orders that need confirmation (WaitingConfirmation and InConfirmation)
        /// </summary>
        ConfirmationQueue = 0,
        /// <summary>
        /// Gets orders that need confirmation and are close to the deadline
        /// </summary>
        ConfirmationQueueImminentDeadline = 1,
        /// <summary>
        /// Gets orders that need confirmation and are past the deadline
        /// </summary>
        ConfirmationQueueDeadlineExpired = 2,
        /// <summary>
        /// Gets orders that have a pending video identification process either 
        /// pending initialize or in progress
        /// </summary>
        VideoIdentificationQueue = 3,
        // Members the site (006) uses.
        DeadlineExpired = ConfirmationQueueDeadlineExpired, // the contract's filters under the names the confirmation list switches on
        ImminentDeadline = ConfirmationQueueImminentDeadline,
    }
}
