namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     Signals that the <see cref="Entities.BioEnrollmentBatch" /> changed state - stopped, suspended or had its input file
///     replaced -
///     while the run was in the middle of something long, such as saving the result file. The run must abandon its work:
///     it no longer owns the batch.
/// </summary>
public class BioEnrollmentBatchStateChangedException : Exception
{
    /// <summary>
    /// Carries only the batch id; the run that catches it must stop writing to the batch.
    /// </summary>
    public BioEnrollmentBatchStateChangedException(Guid batchId)
        : base($"BioEnrollmentBatch {batchId} changed state during the run")
    {
    }
}
