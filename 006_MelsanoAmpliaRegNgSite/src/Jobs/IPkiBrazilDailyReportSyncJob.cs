/*
 * Hangfire job taking a certification authority id, locked against overlapping runs.
 */
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public interface IPkiBrazilDailyReportSyncJob
{
    [DisableConcurrentExecution(1)]
    Task RunAsync(Guid certificationAuthorityId, IJobCancellationToken jct);
}
