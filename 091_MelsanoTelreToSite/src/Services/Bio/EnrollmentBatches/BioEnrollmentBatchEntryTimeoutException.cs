namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     A batch entry did not finish its processing within the batch entry deadline.
///     It stands for a transient external failure, so the run records it without spending one of the
///     entry attempts - see IsTransient.
/// </summary>
public class BioEnrollmentBatchEntryTimeoutException : Exception
{
    /// <summary>
    /// The inner exception keeps the cause of the cancellation; IsTransient matches on this type
    /// alone, whatever the inner exception is.
    /// </summary>
    public BioEnrollmentBatchEntryTimeoutException(TimeSpan timeout, Exception innerException)
        : base($"The entry did not finish within its deadline of {timeout}", innerException)
    {
    }
}
