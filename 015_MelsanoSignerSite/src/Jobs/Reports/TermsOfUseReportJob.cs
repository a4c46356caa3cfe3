/*
 * Background job that builds a report of signed terms-of-use records, optionally limited to one
 * version, in the requested file type, and tells the requesting user where it is. runAsync loads
 * the user and runs processReportAsync inside a culture context built from the user's notification
 * language. Rows are streamed lazily from an ordered query into the report service, then a
 * notification is created, saved and enqueued. On any failure an error notification follows the
 * same save-then-enqueue path, and a failure there is only logged. One DbContext serves the query,
 * the notification writes and every SaveChangesAsync.
 */
using System.Runtime.CompilerServices;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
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

namespace Melsano.Signer.Site.Jobs.Reports;

public class TermsOfUseReportJob : BaseJob, ITermsOfUseReportJob
{
    private readonly AppDbContext dbContext;
    private readonly EdgeReportService reportService;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    private readonly IJobScheduler jobScheduler;
    private readonly NotificationService notificationService;
    private readonly IStringLocalizer<ReportService> reportServiceLocalizer;
    private readonly SocialNameFormatter socialNameFormatter;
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
        IOptions<GeneralConfig> generalConfig,
        SocialNameFormatter socialNameFormatter
    )
    : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        reportService = edgeReportService;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.jobScheduler = jobScheduler;
        this.notificationService = notificationService;
        this.reportServiceLocalizer = reportServiceLocalizer;
        this.socialNameFormatter = socialNameFormatter;
        this.generalConfig = generalConfig.Value;
        logger = loggerFactory.CreateLogger<TermsOfUseReportJob>();
    }

    public async Task RunAsync(
        Guid userId,
        ReportFileTypes fileType,
        int? versionId,
        IJobCancellationToken ct
    )
    {
        await base.RunAsync("TermsOfUseReportJob", ct, c => runAsync(userId, fileType, versionId, c), true);
    }

    private async Task runAsync(
        Guid userId,
        ReportFileTypes fileType,
        int? versionId,
        CancellationToken ct
    )
    {
        var user = await dbContext.Users.FirstOrDefaultAsync(u => u.Id == userId, ct);

        // An unknown user ends the job quietly: there is no one to notify, so no report or error
        // notification is produced.
        if (user is null)
        {
            logger.LogWarning("User {UserId} not found; skipping terms of use report generation", userId);
            return;
        }

        try
        {
            // The using declaration disposes the context at the end of the try block, so the catch
            // path and its error notification run outside this culture.
            using var cultureInfoContext = generalConfig
                .GetCultureInfo(user.NotificationLanguage)
                .CreateContext();
            await processReportAsync(user, fileType, versionId, ct);
        }
        catch (Exception ex)
        {
            logger.LogError(
                ex,
                "An error occurred while generating terms of use report for User {UserId}",
                userId
            );
            // The nested try keeps a failure while notifying from escaping the job; it is only
            // logged.
            try
            {
                await handleReportErrorAsync(user, ct);
            }
            catch (Exception notifyEx)
            {
                logger.LogError(
                    notifyEx,
                    "Failed to notify User {UserId} about the terms of use report error",
                    userId
                );
            }
        }
    }

    private async Task processReportAsync(
        User user,
        ReportFileTypes fileType,
        int? versionId,
        CancellationToken ct
    )
    {
        var query = getQuery(versionId);
        // Nothing is read from the database here; the query runs only when the report service
        // enumerates these rows.
        var entries = getEntriesAsync(query, ct);
        var report = await reportService.GenerateReportAsync(
            fileType,
            entries,
            "TermsOfUseHeader",
            reportServiceLocalizer["TermsOfUseReport"],
            ct
        );
        var notification = await notificationService.NotifyReportAvailableAsync(user, report.Location);

        // The notification is saved before it is enqueued, so the scheduled work is registered
        // only after the save succeeds.
        await dbContext.SaveChangesAsync(ct);

        jobScheduler.Enqueue(notification);
    }

    private async Task handleReportErrorAsync(User user, CancellationToken ct)
    {
        // The error notification passes null where the success path passes a report location.
        var notification = await notificationService.NotifyReportErrorAsync(user, null);

        await dbContext.SaveChangesAsync(ct);

        jobScheduler.Enqueue(notification);
    }

    private IQueryable<SignedTermsOfUse> getQuery(int? versionId)
    {
        // Untracked loading keeps these rows out of the later SaveChangesAsync, while identity
        // resolution still gives rows of the same user one shared User instance. Ordering by
        // creation date fixes the report's row order.
        return dbContext
            .SignedTermsOfUse
            .AsNoTrackingWithIdentityResolution()
            .Include(st => st.User)
            .FilterByVersion(versionId)
            .OrderBy(st => st.CreationDateUtc);
    }

    private async IAsyncEnumerable<SignedTermsOfUseRowModel> getEntriesAsync(
        IQueryable<SignedTermsOfUse> orderedQuery,
        [EnumeratorCancellation] CancellationToken ct = default
    )
    {
        // One handler is fetched per run and reused for every row.
        var handler = identifierHandlerProvider.GetHandler();

        await foreach (var entry in orderedQuery.AsAsyncEnumerable().WithCancellation(ct))
        {
            // Each entity becomes a row as it arrives, so the whole result set is never held in
            // memory at once; ct reaches the query through EnumeratorCancellation and
            // WithCancellation.
            yield return entry.ToReportRow(handler, reportServiceLocalizer, socialNameFormatter);
        }
    }
}
