/*
 * Low-queue report job for a user in a given file type; versionId may be null.
 */
using Hangfire;

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Queue(HangfireQueues.Low)]
public interface ITermsOfUseReportJob
{
    Task RunAsync(Guid userId, ReportFileTypes fileType, int? versionId, IJobCancellationToken ct);
}
