namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     Transient storage contention or I/O failure. Methods that wrap storage in this exception
///     must make the operation idempotent, otherwise a counted per-entry attempt can hide an external
///     side effect that has already happened.
/// </summary>
public class BioEnrollmentBatchStorageException : Exception
{
    /// <summary>
    /// Callers must keep the wrapped operation idempotent, since IsTransient lets it be retried.
    /// </summary>
    public BioEnrollmentBatchStorageException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
