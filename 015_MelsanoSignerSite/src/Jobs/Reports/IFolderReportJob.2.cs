/*
 * Low-queue Hangfire job that builds a subscription's folder report for a user over a UTC date
 * range.
 */
using System;
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Hangfire.Queue("low")]
public interface IFolderReportJob
{
    System.Threading.Tasks.Task RunAsync(Guid userId, Guid subscriptionId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
