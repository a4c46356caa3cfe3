/*
 * Low-queue Hangfire job that builds a subscriptions invoices report of the given type for one
 * month and year.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs.Reports;

[Hangfire.Queue("low")]
public interface ISubscriptionsInvoicesReportJob
{
    Task RunAsync(Guid userId, int month, int year, OrganizationsInvoicesReportTypes reportType, ReportFileTypes fileType, IJobCancellationToken ct);
}
