/*
 * Low-queue report job for a user and a subscription over a UTC start and end date, produced in
 * the requested file type.
 */
using Hangfire;

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Queue(HangfireQueues.Low)]
public interface IFolderReportJob
{
    Task RunAsync(Guid userId, Guid subscriptionId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
