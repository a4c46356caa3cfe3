/*
 * Low-queue Hangfire job that builds a terms-of-use report for a user; the version id is optional.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Hangfire.Queue("low")]
public interface ITermsOfUseReportJob
{
	Task RunAsync(Guid userId, ReportFileTypes fileType, int? versionId, IJobCancellationToken ct);
}
