/*
 * Low-queue Hangfire job that builds a user's documents report over a UTC date range in the chosen
 * file type.
 */
using System;
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Hangfire.Queue("low")]
public interface IUserDocumentsReportJob
{
    System.Threading.Tasks.Task RunAsync(Guid userId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct);
}
