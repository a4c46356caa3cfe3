namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of operations sent by the client that have not completed successfully
/// </summary>
public enum KmipResultStatus
{
    /// <summary>
    /// Anything other than Success is not a completed operation. Pending and Undone must not be
    /// treated as success.
    /// </summary>
    Success = 0,
    OperationFailed = 1,
    OperationPending = 2,
    OperationUndone = 3
}
