/*
 * Low-queue report job that takes month and year as plain ints, so their ranges aren't enforced by
 * the types.
 */
using Hangfire;

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Queue(HangfireQueues.Low)]
public interface ISubscriptionsInvoicesReportJob
{
    Task RunAsync(Guid userId, int month, int year, OrganizationsInvoicesReportTypes reportType, ReportFileTypes fileType, IJobCancellationToken ct);
}
