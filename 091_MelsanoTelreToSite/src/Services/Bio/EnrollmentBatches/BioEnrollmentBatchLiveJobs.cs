namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

/// <summary>
///     The Hangfire jobs the runner can still process: Scheduled, Enqueued, Fetched or Processing.
/// </summary>
public class BioEnrollmentBatchLiveJobs
{
    /// <summary>
    ///     A job of <paramref name="currentGeneration" />, the batch's current generation.
    ///     The batch's own BatchJobId need not say anything: it is rewritten on un-suspension
    ///     while the job with the current generation may still be queued, so checking it would
    ///     suspend a batch that is running fine.
    /// </summary>
    public bool IsLive(Guid batchId, int currentGeneration)
    {
        // A batch with only older generations queued is not live; only its current generation
        // counts.
        return Generations.TryGetValue(batchId, out var generations) && generations.Contains(currentGeneration);
    }

    /// <summary>
    ///     The live run generations of each batch that has at least one live job.
    ///     Older runs may remain queued after the current one starts, so a job is only
    ///     orphaned when its generation is absent from this map as a whole.
    /// </summary>
    public IReadOnlyDictionary<Guid, HashSet<int>> Generations { get; init; } =
        new Dictionary<Guid, HashSet<int>>();

    /// <summary>
    ///     False when Hangfire's lists grew faster than the pages could be read. The sweep then must not act:
    ///     a missing job might just be one that was not read yet.
    /// </summary>
    public bool Complete { get; init; } = true;
}
