/*
 * runAsync composes the invoice query up front and narrows it by owner kind. It passes the query,
 * with the InvoiceReport title, to RunRequestedReportAsync. The invoices are read only when
 * EdgeReportService enumerates getEntriesAsync, which awaits one converted row per invoice.
 * Headers use the invoice prefix instead of the document one, and no subscription id goes with the
 * notifications.
 */
using System.Runtime.CompilerServices;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Signer.Site.Services.Reports;
using Melsano.Signer.Site.Services.Reports.Models.Invoices;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs.Reports;

/// <summary>
/// Builds the report of the subscriptions' invoices of one month (personal accounts, organizations or
/// both, as ReportService filtered them when it queued the job) in the requester's language, and tells
/// the requester where it is, or that it failed.
/// </summary>
public class SubscriptionsInvoicesReportJob : BaseDocumentsReportJob, ISubscriptionsInvoicesReportJob
{
    /// <summary>
    /// Headers are looked up as this prefix plus the row property's name; for example, a property
    /// Total needs the resource InvoiceHeaderTotal.
    /// </summary>
    private const string InvoiceHeaderLocalizerPrefix = "InvoiceHeader";

    /// <summary>
    /// Used only by the row converter, once per invoice.
    /// </summary>
    private readonly InvoiceService invoiceService;
    private readonly IStringLocalizer<ReportService> reportServiceLocalizer;
    private readonly ILogger<SubscriptionsInvoicesReportJob> logger;

    public SubscriptionsInvoicesReportJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        AppDbContext dbContext,
        EdgeReportService edgeReportService,
        ReportConverter reportConverter,
        IdentifierHandlerProvider identifierHandlerProvider,
        IJobScheduler jobScheduler,
        NotificationService notificationService,
        InvoiceService invoiceService,
        IStringLocalizer<ReportService> reportServiceLocalizer,
        IOptions<GeneralConfig> generalConfig)
        : base(loggerFactory, executionLocator, dbContext, edgeReportService, reportConverter, identifierHandlerProvider, jobScheduler, notificationService, generalConfig)
    {
        this.invoiceService = invoiceService;
        this.reportServiceLocalizer = reportServiceLocalizer;
        logger = loggerFactory.CreateLogger<SubscriptionsInvoicesReportJob>();
    }

    /// <summary>
    /// month and year are matched exactly as given; nothing here checks their range.
    /// </summary>
    public async Task RunAsync(Guid userId, int month, int year, OrganizationsInvoicesReportTypes reportType, ReportFileTypes fileType, IJobCancellationToken ct)
    {
        await base.RunAsync(nameof(SubscriptionsInvoicesReportJob), ct, c => runAsync(userId, month, year, reportType, fileType, c), producesNotification: true);
    }

    private Task runAsync(Guid userId, int month, int year, OrganizationsInvoicesReportTypes reportType, ReportFileTypes fileType, CancellationToken ct)
    {
        // Each invoice is loaded with its Subscription, that subscription's Owner, and its
        // InvoiceTotals for the row converter. Only invoices whose Month and Year both equal the
        // arguments match; for example, month 3 takes rows with Month 3 of that Year only.
        var query = DbContext.Invoices
            .AsSplitQuery()
            .AsNoTrackingWithIdentityResolution()
            .Include(i => i.Subscription).ThenInclude(s => s.Owner)
            .Include(i => i.InvoiceTotals)
            .Where(i => i.Year == year && i.Month == month);
        // The same ownership filter ReportService checked before queuing the job.
        if (reportType == OrganizationsInvoicesReportTypes.PersonalAccountOnly)
        {
            // A subscription with an owner is a personal account.
            query = query.Where(i => i.Subscription.OwnerId.HasValue);
        }
        else if (reportType == OrganizationsInvoicesReportTypes.OrganizationOnly)
        {
            // A subscription without an owner is an organization. Any other report type leaves
            // both kinds in the query.
            query = query.Where(i => !i.Subscription.OwnerId.HasValue);
        }
        // Invoices are written in Id order. A null subscription id is passed to both the available
        // and the error notifications.
        return RunRequestedReportAsync(userId, "subscriptions invoices", logger, fileType, () => reportServiceLocalizer["InvoiceReport"],
            () => getEntriesAsync(query.OrderBy(i => i.Id), ct), null, ct, InvoiceHeaderLocalizerPrefix);
    }

    /// <summary>
    /// The handler is taken once per run, and [EnumeratorCancellation] lets the writer's token
    /// cancel the read as well.
    /// </summary>
    private async IAsyncEnumerable<SubscriptionsInvoiceRowModel> getEntriesAsync(IQueryable<Invoice> orderedQuery, [EnumeratorCancellation] CancellationToken ct = default)
    {
        var handler = IdentifierHandlerProvider.GetHandler();
        await foreach (var invoice in orderedQuery.AsAsyncEnumerable().WithCancellation(ct))
        {
            // Each row's conversion is awaited before the next invoice is read, so rows come out
            // in query order.
            yield return await ReportConverter.ToSubscriptionsInvoiceRowModelAsync(invoice, handler, invoiceService);
        }
    }
}
