/*
 * Low-queue report job for one user over a UTC start and end date, in the requested file type.
 */
using Hangfire;

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Queue(HangfireQueues.Low)]
public interface IUserDocumentsReportJob
{
    Task RunAsync(Guid userId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
