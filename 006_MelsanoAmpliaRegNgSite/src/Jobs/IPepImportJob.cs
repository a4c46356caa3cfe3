/*
 * Hangfire job given one pepImportId, locked against overlapping runs.
 */
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public interface IPepImportJob
{
    [DisableConcurrentExecution(1)]
    public Task RunAsync(
        Guid pepImportId,
        IJobCancellationToken jct);
}
