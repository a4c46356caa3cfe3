/*
 * Parameterless Hangfire job; DisableConcurrentExecution keeps its runs from overlapping.
 */
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public interface ISafOccurrencesProcessJob
{
    [DisableConcurrentExecution(1)]
    public Task RunAsync(IJobCancellationToken jct);
}
