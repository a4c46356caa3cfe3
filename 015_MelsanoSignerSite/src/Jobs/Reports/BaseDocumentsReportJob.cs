using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs.Reports;

/// <summary>
/// Base of the report jobs the report requests queue when a report is too large to build in the request:
/// the report is written from the streamed rows into the report store and the requester is told where it
/// is, or that it failed (each notification saved, then queued to send).
/// </summary>
public abstract class BaseDocumentsReportJob : BaseJob
{
    protected const string DocumentHeaderLocalizerPrefix = "DocumentHeader";

    protected readonly AppDbContext DbContext;
    protected readonly EdgeReportService EdgeReportService;
    protected readonly ReportConverter ReportConverter;
    protected readonly IdentifierHandlerProvider IdentifierHandlerProvider;
    protected readonly IJobScheduler JobScheduler;
    protected readonly NotificationService NotificationService;
    protected readonly GeneralConfig GeneralConfig;

    protected BaseDocumentsReportJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        AppDbContext dbContext,
        EdgeReportService edgeReportService,
        ReportConverter reportConverter,
        IdentifierHandlerProvider identifierHandlerProvider,
        IJobScheduler jobScheduler,
        NotificationService notificationService,
        IOptions<GeneralConfig> generalConfig)
        : base(loggerFactory, executionLocator)
    {
        DbContext = dbContext;
        EdgeReportService = edgeReportService;
        ReportConverter = reportConverter;
        IdentifierHandlerProvider = identifierHandlerProvider;
        JobScheduler = jobScheduler;
        NotificationService = notificationService;
        GeneralConfig = generalConfig.Value;
    }

    /// <summary>
    /// Runs the report's work as every job runs; producesNotification names a run whose outcome reaches
    /// the requester as a notification the work itself saves and queues.
    /// </summary>
    protected Task RunAsync(string jobName, IJobCancellationToken? ct, Func<CancellationToken, Task> work, bool producesNotification)
        => base.RunAsync(jobName, ct, work);

    /// <summary>
    /// Writes the report from the entries (read only now) and notifies its location.
    /// </summary>
    protected async Task ProcessReportAsync<T>(ReportFileTypes fileType, IAsyncEnumerable<T> entries, string title,
        Func<string, Task<Notification>> notifyAvailable, CancellationToken ct, string headerPrefix = DocumentHeaderLocalizerPrefix)
    {
        var report = await EdgeReportService.GenerateReportAsync(fileType, entries, headerPrefix, title, ct);
        var notification = await notifyAvailable(report.Location);
        // Saved before it is queued, so the send job finds it.
        await DbContext.SaveChangesAsync(ct);
        JobScheduler.Enqueue(notification);
    }

    /// <summary>
    /// Runs a report for its requester in the requester's language: a user deleted after the job was queued
    /// ends it quietly; a failure is logged and the requester told of it (a failed notice only logged).
    /// </summary>
    protected async Task RunRequestedReportAsync<T>(Guid userId, string reportName, ILogger logger, ReportFileTypes fileType,
        Func<string> title, Func<IAsyncEnumerable<T>> entries, Guid? subscriptionId, CancellationToken ct, string headerPrefix = DocumentHeaderLocalizerPrefix)
    {
        var user = await DbContext.Users.FirstOrDefaultAsync(u => u.Id == userId, ct);
        if (user == null)
        {
            logger.LogWarning("User {UserId} not found; skipping {ReportName} report generation", userId, reportName);
            return;
        }
        try
        {
            using var ctx = GeneralConfig.GetCultureInfo(user.NotificationLanguage).CreateContext();
            await ProcessReportAsync(fileType, entries(), title(),
                async location => await NotificationService.NotifyReportAvailableAsync(user, location, subscriptionId), ct, headerPrefix);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "An error occurred while generating {ReportName} report for User {UserId}", reportName, userId);
            try
            {
                await HandleReportErrorAsync(() => NotificationService.NotifyReportErrorAsync(user, subscriptionId), ct);
            }
            catch (Exception notifyEx)
            {
                logger.LogError(notifyEx, "Failed to notify User {UserId} about the {ReportName} report error", userId, reportName);
            }
        }
    }

    protected async Task HandleReportErrorAsync(Func<Task<Notification>> notifyError, CancellationToken ct)
    {
        var notification = await notifyError();
        await DbContext.SaveChangesAsync(ct);
        JobScheduler.Enqueue(notification);
    }
}
