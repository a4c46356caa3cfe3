/*
 * Lists the states a document batch can be in. Some members carry a three-letter Code attribute
 * and the rest carry none. Values are implicit ordinals in declaration order, so inserting or
 * reordering members changes the number behind every later member.
 */
namespace Melsano.Signer.Api
{
    /// <summary>
    /// Status of a document batch (members as the site uses them).
    /// </summary>
    public enum DocumentBatchStatus
    {
        /// <summary>
        /// Created is 0, the default of an unset field. It has no Code attribute, like Canceled,
        /// Running, Creating, Failed, Queued and Started.
        /// </summary>
        Created,
        [Melsano.DataAnnotations.Code("NPR")]
        NotProcessed,
        [Melsano.DataAnnotations.Code("NCO")]
        NotCompleted,
        [Melsano.DataAnnotations.Code("INI")]
        Initialized,
        [Melsano.DataAnnotations.Code("COM")]
        Completed,
        [Melsano.DataAnnotations.Code("PRO")]
        Processing,
        [Melsano.DataAnnotations.Code("FSU")]
        FinishedSuccessfully,
        [Melsano.DataAnnotations.Code("CRE")]
        CancelRequested,
        Canceled,
        Running,
        [Melsano.DataAnnotations.Code("INT")]
        Initialing,
        Creating,
        Failed,
        Queued,
        Started,
        [Melsano.DataAnnotations.Code("CMP")]
        Completing,
        [Melsano.DataAnnotations.Code("CAN")]
        Canceling
    }
}
