/*
 * Produces one user's documents report for a UTC date window and tells that user where it is
 * stored. RunAsync hands the work to the base job runner under this job's name with
 * producesNotification set, and the runner invokes runAsync with a plain CancellationToken.
 * runAsync loads the user and applies their notification-language culture. It then streams report
 * rows lazily from an ordered query into ProcessReportAsync. Failures are logged and reported to
 * the user, and a failure in that error notice is also logged and swallowed.
 */
using System.Runtime.CompilerServices;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Signer.Site.Services.Reports.Models;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs.Reports;

public class UserDocumentsReportJob : BaseDocumentsReportJob, IUserDocumentsReportJob
{
    private readonly IStringLocalizer<ReportService> _reportServiceLocalizer;
    private readonly ILogger<UserDocumentsReportJob> _logger;

    public UserDocumentsReportJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        AppDbContext dbContext,
        EdgeReportService edgeReportService,
        ReportConverter reportConverter,
        IdentifierHandlerProvider identifierHandlerProvider,
        IJobScheduler jobScheduler,
        NotificationService notificationService,
        IStringLocalizer<ReportService> reportServiceLocalizer,
        IOptions<GeneralConfig> generalConfig)
        : base(loggerFactory, executionLocator, dbContext, edgeReportService, reportConverter, identifierHandlerProvider, jobScheduler, notificationService, generalConfig)
    {
        _reportServiceLocalizer = reportServiceLocalizer;
        _logger = loggerFactory.CreateLogger<UserDocumentsReportJob>();
    }

    public async Task RunAsync(Guid userId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct)
    {
        await base.RunAsync(nameof(UserDocumentsReportJob), ct, c => runAsync(userId, startDateUtc, endDateUtc, fileType, c), producesNotification: true);
    }

    private async Task runAsync(Guid userId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, CancellationToken ct)
    {
        var user = await DbContext.Users.FirstOrDefaultAsync(u => u.Id == userId, ct);
        // An unknown user ends the job quietly, with no error notice, because both notifications
        // need the user entity.
        if (user == null)
        {
            _logger.LogWarning("User {UserId} not found; skipping user documents report generation", userId);
            return;
        }

        try
        {
            // The using declaration keeps this culture scope until the try block ends, so the
            // localized report title and the availability notice are produced in it.
            using var ctx = GeneralConfig.GetCultureInfo(user.NotificationLanguage).CreateContext();

            var query = getQuery(user.Id, startDateUtc, endDateUtc);
            // Nothing is read from the database here; the query runs only when ProcessReportAsync
            // enumerates the rows.
            var entries = getEntriesAsync(query, ct);

            await ProcessReportAsync(
                fileType,
                entries,
                _reportServiceLocalizer["DocumentsReport"],
                async location => await NotificationService.NotifyReportAvailableAsync(user, location),
                ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while generating user documents report for User {UserId}", userId);

            // This is nested so that a failing error notice cannot escape the catch block; it is
            // logged and dropped instead.
            try
            {
                await HandleReportErrorAsync(() => NotificationService.NotifyReportErrorAsync(user), ct);
            }
            catch (Exception notifyEx)
            {
                _logger.LogError(notifyEx, "Failed to notify User {UserId} about the user documents report error", userId);
            }
        }
    }

    private IQueryable<Document> getQuery(Guid userId, DateTime startDateUtc, DateTime endDateUtc)
    {
        // The window is half-open: a document created exactly at endDateUtc is excluded and
        // belongs to the next window. Membership is tested with Any, so several DocumentUsers rows
        // for the same user still yield the document once.
        return DbContext.Documents
            .AsSplitQuery()
            .AsNoTrackingWithIdentityResolution()
            .Where(d => d.CreationDateUtc >= startDateUtc && d.CreationDateUtc < endDateUtc
                && DbContext.DocumentUsers.Any(du => du.DocumentId == d.Id && du.UserId == userId))
            .IncludeReportParticipant()
            .OrderBy(d => d.CreationDateUtc);
    }

    private async IAsyncEnumerable<UserDocumentsRowModel> getEntriesAsync(IQueryable<Document> orderedQuery, [EnumeratorCancellation] CancellationToken ct = default)
    {
        // One handler is fetched per enumeration and shared by every row.
        var handler = IdentifierHandlerProvider.GetHandler();
        // The token can arrive as the argument or through WithCancellation on the caller's side;
        // EnumeratorCancellation merges both, and either stops streaming between rows.
        await foreach (var document in orderedQuery.AsAsyncEnumerable().WithCancellation(ct))
        {
            yield return ReportConverter.ToUserDocumentsRowModel(document, handler);
        }
    }
}
