namespace Melsano.Signer.Api
{
    /// <summary>
    /// Status of a document batch (members as the site uses them).
    /// </summary>
    public enum DocumentBatchStatus
    {
        Created,
        NotProcessed,
        NotCompleted,
        Initialized,
        Completed,
        Processing,
        FinishedSuccessfully,
        CancelRequested,
        Canceled,
        Running,
        Initialing,
        Creating,
        Failed,
        Queued,
        Started,
        Completing,
        Canceling
    }
}
