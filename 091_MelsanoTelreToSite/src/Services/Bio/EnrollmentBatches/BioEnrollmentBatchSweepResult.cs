/*
 * Gathers a sweep's results: Guid lists for entry categories and string lists for deleted copies
 * and failures, each starting empty.
 */
namespace Melsano.TelreTo.Site.Services.Bio.EnrollmentBatches;

public class BioEnrollmentBatchSweepResult
{
    public List<Guid> Reenqueued { get; } = [];
    public List<Guid> Suspended { get; } = [];
    public List<Guid> AbortedEntriesFailed { get; } = [];
    public List<string> CopiesDeleted { get; } = [];
    public List<string> Failures { get; } = [];
}
