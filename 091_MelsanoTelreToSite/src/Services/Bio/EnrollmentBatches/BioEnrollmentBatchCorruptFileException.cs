namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     The input file of an entry cannot be processed and retrying will not change that, so the
///     failure gets recorded for the entry instead of as a systemic failure.
/// </summary>
public class BioEnrollmentBatchCorruptFileException : Exception
{
    /// <summary>
    /// IsDeterministicRunFailure treats this type as one that will recur on every retry.
    /// </summary>
    public BioEnrollmentBatchCorruptFileException(string message)
        : base(message)
    {
    }
}
