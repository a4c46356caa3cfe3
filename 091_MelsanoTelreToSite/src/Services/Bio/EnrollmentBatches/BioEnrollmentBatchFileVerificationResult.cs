/*
 * Holds whether a batch file verified, its length in bytes, and any exception raised while reading
 * it.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public class BioEnrollmentBatchFileVerificationResult
{
    public bool Verified { get; init; }
    public long FileLength { get; init; }
    public Exception? ReadError { get; init; }
}
