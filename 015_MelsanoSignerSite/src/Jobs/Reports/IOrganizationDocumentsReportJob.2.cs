/*
 * Low-queue Hangfire job that builds an organization's documents report for a user over a UTC date
 * range.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Hangfire.Queue("low")]
public interface IOrganizationDocumentsReportJob
{
	Task RunAsync(Guid userId, Guid organizationId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
