/*
 * Follows the same path as the folder report: RunAsync, the base runner, then
 * RunRequestedReportAsync with a delayed title and query. getEntriesAsync converts each document,
 * here to an OrganizationDocumentsRowModel. The organization id is matched against the documents'
 * SubscriptionId and is also passed as the notification's subscription.
 */
using System.Runtime.CompilerServices;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Signer.Site.Services.Reports.Models;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs.Reports;

/// <summary>
/// Builds the report of all an organization's documents, deleted ones too (query filters ignored, as
/// ReportService counts them), created in the period (end excluded), in the requester's language, and tells
/// the requester where it is, or that it failed.
/// </summary>
public class OrganizationDocumentsReportJob : BaseDocumentsReportJob, IOrganizationDocumentsReportJob
{
    private readonly IStringLocalizer<ReportService> reportServiceLocalizer;
    private readonly ILogger<OrganizationDocumentsReportJob> logger;

    public OrganizationDocumentsReportJob(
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
        this.reportServiceLocalizer = reportServiceLocalizer;
        logger = loggerFactory.CreateLogger<OrganizationDocumentsReportJob>();
    }

    /// <summary>
    /// The base runner receives this class's name as the job name. Hangfire stores these parameters
    /// with the queued job.
    /// </summary>
    public async Task RunAsync(Guid userId, Guid organizationId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, IJobCancellationToken ct)
    {
        await base.RunAsync(nameof(OrganizationDocumentsReportJob), ct, c => runAsync(userId, organizationId, startDateUtc, endDateUtc, fileType, c), producesNotification: true);
    }

    /// <summary>
    /// IgnoreQueryFilters drops the context's global filters on Documents, so rows those filters
    /// would hide are included. The range is half-open: a document created exactly at endDateUtc
    /// belongs to a period starting there, so back-to-back periods count it once. Rows are read
    /// through split queries, untracked, oldest first.
    /// </summary>
    private Task runAsync(Guid userId, Guid organizationId, DateTime startDateUtc, DateTime endDateUtc, ReportFileTypes fileType, CancellationToken ct)
        => RunRequestedReportAsync(userId, "organization documents", logger, fileType, () => reportServiceLocalizer["DocumentsReport"],
            () => getEntriesAsync(DbContext.Documents
                .IgnoreQueryFilters()
                .AsSplitQuery()
                .AsNoTrackingWithIdentityResolution()
                .Where(d => d.SubscriptionId == organizationId && d.CreationDateUtc >= startDateUtc && d.CreationDateUtc < endDateUtc)
                .IncludeReportParticipant()
                .OrderBy(d => d.CreationDateUtc), ct),
            organizationId, ct);

    /// <summary>
    /// One handler serves the whole run, and the query executes only when this enumerator is first
    /// advanced. The writer's token also reaches it through [EnumeratorCancellation].
    /// </summary>
    private async IAsyncEnumerable<OrganizationDocumentsRowModel> getEntriesAsync(IQueryable<Document> orderedQuery, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var handler = IdentifierHandlerProvider.GetHandler();
        await foreach (var document in orderedQuery.AsAsyncEnumerable().WithCancellation(ct))
        {
            // Each document becomes one row as soon as it is read, so the rows keep creation-date
            // order.
            yield return ReportConverter.ToOrganizationDocumentsRowModel(document, handler);
        }
    }
}
