using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Order event types
    /// </summary>
    public enum OrderEventTypes
    {
        /// <summary>
        /// Pending
        /// </summary>
        [Code("PND")]
        Pending = 1,

        /// <summary>
        /// Approval
        /// </summary>
        [Code("APV")]
        Approval = 2,

        /// <summary>
        /// Decline
        /// </summary>
        [Code("DEC")]
        Decline = 3,

        /// <summary>
        /// Unlock
        /// </summary>
        [Code("UNL")]
        Unlock = 4,

        /// <summary>
        /// Max attempts lock
        /// </summary>
        [Code("MAL")]
        MaxAttemptsLock = 5,

        /// <summary>
        /// Holder issues certificate
        /// </summary>
        [Code("ISS")]
        HolderIssuesCertificate = 6,

        /// <summary>
        /// Revoke
        /// </summary>
        [Code("REV")]
        Revoke = 7
    }
}
