namespace Melsano.Signer.Api
{
    /// <summary>
    /// Status of a document (members as the site uses them).
    /// </summary>
    public enum DocumentStatus
    {
        NotStarted,
        Opened,
        Paused,
        Refused,
        Created,
        Completed,
        Canceled,
        Surrogated,
        Expired,
        Processing,
        Rejected,
        EndingFlow,
        Concluded,
        InProgress,
        WaitingSigners,
        Draft,
        Pending,
        DRAFT,
        Waiting,
        Running,
        WaitingSignatures,
        DefinitionPending,
        IN_PROGRESS,
        PAUSED
    }
}
