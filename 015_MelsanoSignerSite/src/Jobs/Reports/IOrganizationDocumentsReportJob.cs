/*
 * Low-queue report job for a user and an organization over a UTC start and end date, in the
 * requested file type.
 */
using Hangfire;

using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Queue(HangfireQueues.Low)]
public interface IOrganizationDocumentsReportJob
{
    Task RunAsync(Guid userId, Guid organizationId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
