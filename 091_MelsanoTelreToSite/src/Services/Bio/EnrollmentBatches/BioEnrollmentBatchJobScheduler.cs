using Melsano.TelreTo.Site.Jobs;

namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     Enqueues a run of a batch through its Hangfire job.
///     It exists as the mirror of <see cref="IBioEnrollmentBatchJobInspector" />: every job call of the area
///     goes through a service that tests can replace, while <see cref="BioEnrollmentBatchJob" /> itself works only
///     inside a Hangfire server.
/// </summary>
public class BioEnrollmentBatchJobScheduler : IBioEnrollmentBatchJobScheduler
{
    public void Enqueue(Guid batchId, int runGeneration)
    {
        // Kept as a thin pass-through so tests can replace scheduling without a Hangfire server.
        BioEnrollmentBatchJob.Enqueue(batchId, runGeneration);
    }
}
