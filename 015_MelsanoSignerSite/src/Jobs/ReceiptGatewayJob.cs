/*
 * Fetches pending receipts for invoices in bounded batches and issues single receipts, both as
 * background jobs, and adjusts how often its own recurring check runs. RunCheckReceipts takes up
 * to 20 pending receipts during business hours, or 100 outside them. It fetches each in turn
 * through ReceiptService and then resets the FetchReceipts recurring job: every five minutes if
 * any were found, once a day at 01:00 if none were. RunIssueReceipt loads one invoice with its
 * receipts and hands it to ReceiptService.IssueAsync.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class ReceiptGatewayJob : BaseJob, IReceiptGatewayJob
{
    private readonly AppDbContext dbContext;
    private readonly ReceiptService receiptService;
    private readonly ReceiptRepository receiptRepository;
    private readonly InvoiceRepository invoiceRepository;
    private readonly IOptions<BillingConfig> billingConfig;
    private readonly ILogger<ReceiptGatewayJob> logger;
    private readonly InvoiceReceiptConfig receiptConfig;
    private readonly AppGeneralConfig appGeneralConfig;
    private readonly BusinessHoursConfig businessHoursConfig;
    private readonly ITimeService timeService;
    private readonly IJobScheduler jobScheduler;
    /// <summary>
    /// A smaller batch is used during business hours than outside them.
    /// </summary>
    private readonly int numberOfJobsOnBusinessHours = 20;
    private readonly int numberOfJobsNotOnBusinessHours = 100;

    public ReceiptGatewayJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        AppDbContext dbContext,
        IOptions<BusinessHoursConfig> businessHoursConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        ReceiptService receiptService,
        ReceiptRepository receiptRepository,
        InvoiceRepository invoiceRepository,
        IOptions<InvoiceReceiptConfig> receiptConfig,
        IOptions<BillingConfig> billingConfig,
        ITimeService timeService,
        ILogger<ReceiptGatewayJob> logger,
        IJobScheduler jobScheduler) : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        this.receiptService = receiptService;
        this.receiptRepository = receiptRepository;
        this.invoiceRepository = invoiceRepository;
        this.billingConfig = billingConfig;
        this.logger = logger;
        this.jobScheduler = jobScheduler;
        this.receiptConfig = receiptConfig.Value;
        this.appGeneralConfig = appGeneralConfig.Value;
        this.businessHoursConfig = businessHoursConfig.Value;
        this.timeService = timeService;
    }

    public async Task RunCheckReceipts(IJobCancellationToken jct)
    {
        await base.RunAsync("RunCheckReceipts", jct, (ct) => checkReceiptsAsync(ct));
    }

    public async Task RunIssueReceipt(int invoiceId, IJobCancellationToken jct)
    {
        await base.RunAsync("RunIssueReceipt", jct, (ct) => issueReceiptAsync(invoiceId, ct));
    }

    private async Task issueReceiptAsync(int invoiceId, CancellationToken ct)
    {
        var invoice = await invoiceRepository.SelectWithReceiptsByIdAsync(invoiceId);
        await receiptService.IssueAsync(invoice);
    }

    private async Task checkReceiptsAsync(CancellationToken ct)
    {
        // When billing or receipts are turned off, no fetching is done, but the job is still kept
        // on its daily 01:00 schedule so it runs again later.
        if (!billingConfig.Value.Enabled || !receiptConfig.Enabled)
        {
            jobScheduler.AddOrUpdateRecurring<IReceiptGatewayJob>(RecurringJobs.FetchReceipts.ToString(), j => j.RunCheckReceipts(JobCancellationToken.Null), "0 1 * * *");
            return;
        }

        // This is the current UTC date. A receipt already fetched earlier today is skipped until
        // tomorrow.
        var today = timeService.GetUtcNow().Date;
        var inBusinessHours = businessHoursConfig.IsNowBusinessHour();
        var numberOfJobs = inBusinessHours ? numberOfJobsOnBusinessHours : numberOfJobsNotOnBusinessHours;
        // Selects receipts that still have a pending action code and were never fetched or were
        // last fetched on an earlier UTC day. The oldest fetch dates come first, and the Invoice
        // is loaded alongside because FetchAsync works on the receipt together with it.
        var receipts = await dbContext.Receipts
            .Where(r => !string.IsNullOrEmpty(r.PendingActionCode) && (r.FetchDateUtc == null || r.FetchDateUtc.Value.Date < today))
            .Include(r => r.Invoice)
            .OrderBy(r => r.FetchDateUtc)
            .Take(numberOfJobs)
            .ToListAsync();

        foreach (var receipt in receipts)
        {
            try
            {
                // Receipts are fetched one at a time on the shared context, so each fetch finishes
                // before the next one starts.
                await receiptService.FetchAsync(receipt);
            }
            catch (Exception ex)
            {
                // After a failed fetch, whatever the shared context is tracking is saved before
                // the loop moves on. If this save throws, the exception leaves the loop and the
                // schedule below is not updated.
                await dbContext.SaveChangesAsync();
                logger.LogError(EventIds.CheckReceiptJobFailed, ex, "An error occurred while trying to fetch receipt {ReceiptId}", receipt.Id);
            }
        }

        string cron;
        if (receipts.Any())
        {
            logger.LogInformation("{ReceiptCount} jobs were enqueued to fetch receipts", receipts.Count);
            // Every five minutes while receipts are still being found.
            cron = "*/5 * * * *";
        }
        else
        {
            logger.LogInformation("No receipt to fetch was found, this job will run again after a long period");
            cron = "0 1 * * *";
        }

        // The same recurring id is used in every branch, so each run replaces the schedule set by
        // the previous run.
        jobScheduler.AddOrUpdateRecurring<IReceiptGatewayJob>(RecurringJobs.FetchReceipts.ToString(), j => j.RunCheckReceipts(JobCancellationToken.Null), cron);
    }
}
