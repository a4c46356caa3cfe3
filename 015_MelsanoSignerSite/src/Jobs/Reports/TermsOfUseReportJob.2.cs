/*
 * Builds a report of signed terms-of-use records as a background job for one user and notifies
 * that user when the report is ready or when it fails. RunAsync passes runAsync to the base job
 * runner as a lambda, which receives a CancellationToken. runAsync loads the user, applies the
 * user's notification culture, and calls processReportAsync. processReportAsync builds an ordered
 * query, streams rows lazily through getEntriesAsync into the report service, then creates a
 * notification, saves the context and enqueues the notification. Any failure sends an error
 * notification, which follows the same save-then-enqueue order.
 */
using System.Runtime.CompilerServices;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Signer.Site.Services.Reports.Models;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs.Reports
{
    public class TermsOfUseReportJob : BaseJob, ITermsOfUseReportJob
    {
        private readonly AppDbContext appDbContext;
        private readonly EdgeReportService edgeReportService;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly IJobScheduler jobScheduler;
        private readonly NotificationService notificationService;
        private readonly IStringLocalizer<ReportService> reportLocalizer;
        private readonly GeneralConfig generalConfig;
        private readonly ILogger<TermsOfUseReportJob> logger;

        public TermsOfUseReportJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            AppDbContext dbContext,
            EdgeReportService edgeReportService,
            IdentifierHandlerProvider identifierHandlerProvider,
            IJobScheduler jobScheduler,
            NotificationService notificationService,
            IStringLocalizer<ReportService> reportServiceLocalizer,
            IOptions<GeneralConfig> generalConfig
        ) : base(loggerFactory, executionLocator)
        {
            this.appDbContext = dbContext;
            this.edgeReportService = edgeReportService;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.jobScheduler = jobScheduler;
            this.notificationService = notificationService;
            this.reportLocalizer = reportServiceLocalizer;
            this.generalConfig = generalConfig.Value;
            this.logger = loggerFactory.CreateLogger<TermsOfUseReportJob>();
        }

        public async Task RunAsync(Guid userId, ReportFileTypes fileType, int? versionId, IJobCancellationToken ct)
        {
            await base.RunAsync("TermsOfUseReportJob", ct, c => runAsync(userId, fileType, versionId, c), true);
        }

        private async Task runAsync(Guid userId, ReportFileTypes fileType, int? versionId, CancellationToken ct)
        {
            var user = await this.appDbContext.Users.FirstOrDefaultAsync(u => u.Id == userId, ct);

            // A missing user ends the job with only a warning, because there is nobody to notify
            // and no language to choose.
            if (user == null)
            {
                this.logger.LogWarning("User {UserId} not found; skipping terms of use report generation", userId);
                return;
            }

            try
            {
                // The culture scope covers only report generation. The catch block therefore runs
                // after the scope has been disposed.
                using (this.generalConfig.GetCultureInfo(user.NotificationLanguage).CreateContext())
                {
                    await this.processReportAsync(user, fileType, versionId, ct);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "An error occurred while generating terms of use report for User {UserId}", userId);

                // The error notification is guarded too, so a failure while notifying is logged
                // instead of escaping the job.
                try
                {
                    await this.handleReportErrorAsync(user, ct);
                }
                catch (Exception innerEx)
                {
                    this.logger.LogError(innerEx, "Failed to notify User {UserId} about the terms of use report error", userId);
                }
            }
        }

        private async Task processReportAsync(
            User user,
            ReportFileTypes fileType,
            int? versionId,
            CancellationToken ct)
        {
            var orderedQuery = this.getQuery(versionId);
            // entries is not enumerated here. The query runs only when GenerateReportAsync
            // iterates the async sequence, so rows stream from the database rather than being
            // loaded up front.
            var entries = this.getEntriesAsync(orderedQuery, ct);
            var ticketModel = await this.edgeReportService.GenerateReportAsync(
                fileType,
                entries,
                "TermsOfUseHeader",
                this.reportLocalizer["TermsOfUseReport"],
                ct);
            var notification = await this.notificationService.NotifyReportAvailableAsync(user, ticketModel.Location);

            // SaveChangesAsync runs before Enqueue, so the notification is queued only after the
            // context's pending changes are committed. If saving throws, nothing is enqueued and
            // runAsync's catch sends the error notification instead.
            await this.appDbContext.SaveChangesAsync(ct);

            this.jobScheduler.Enqueue(notification);
        }

        private async Task handleReportErrorAsync(User user, CancellationToken ct)
        {
            var notification = await this.notificationService.NotifyReportErrorAsync(user);

            await this.appDbContext.SaveChangesAsync(ct);

            this.jobScheduler.Enqueue(notification);
        }

        private IQueryable<SignedTermsOfUse> getQuery(int? versionId)
        {
            // AsNoTrackingWithIdentityResolution keeps these read-only rows out of the change
            // tracker, which matters because the same context is saved later. It still lets rows
            // from the same signer share one User instance.
            return this.appDbContext.SignedTermsOfUse
                .AsNoTrackingWithIdentityResolution()
                .Include(st => st.User)
                .FilterByVersion(versionId)
                .OrderBy(st => st.CreationDateUtc);
        }

        private async IAsyncEnumerable<SignedTermsOfUseRowModel> getEntriesAsync(
            IQueryable<SignedTermsOfUse> orderedQuery,
            [EnumeratorCancellation] CancellationToken ct = default)
        {
            // The handler is fetched once and reused for every row.
            var handler = this.identifierHandlerProvider.GetHandler();

            // WithCancellation, together with the [EnumeratorCancellation] parameter, lets the
            // token stop the database enumeration between rows.
            await foreach (var signedTerm in orderedQuery.AsAsyncEnumerable().WithCancellation(ct))
            {
                yield return signedTerm.ToReportRow(handler, this.reportLocalizer);
            }
        }
    }
}
