/*
 * Runs the Hangfire jobs that issue a receipt for one invoice and that poll pending receipts
 * through ReceiptService. The polling job fetches a batch of receipts that still carry a pending
 * action code and were not fetched earlier today. It then rewrites its own recurring schedule:
 * every five minutes while the batch was non-empty, and daily at 01:00 when nothing was found or
 * when billing or receipts are turned off. The batch is smaller during business hours than outside
 * them. Both public entry points run their work through BaseJob.RunAsync under a fixed label.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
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
        /// <summary>
        /// Batch limits for one polling run: 20 receipts inside business hours, 100 outside them.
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
            ILogger<ReceiptGatewayJob> logger
        ) : base(loggerFactory, executionLocator)
        {
            this.dbContext = dbContext;
            this.receiptService = receiptService;
            this.receiptRepository = receiptRepository;
            this.invoiceRepository = invoiceRepository;
            this.billingConfig = billingConfig;
            this.logger = logger;
            this.receiptConfig = receiptConfig.Value;
            this.appGeneralConfig = appGeneralConfig.Value;
            this.businessHoursConfig = businessHoursConfig.Value;
        }

        public async Task RunCheckReceipts(IJobCancellationToken jct)
        {
            await base.RunAsync("RunCheckReceipts", jct, ct => checkReceiptsAsync(ct)
            );
        }

        public async Task RunIssueReceipt(int invoiceId, IJobCancellationToken jct)
        {
            await base.RunAsync("RunIssueReceipt", jct, ct => issueReceiptAsync(invoiceId, ct)
            );
        }


        /// <summary>
        /// Loads the invoice together with its receipts and hands it to ReceiptService.IssueAsync;
        /// the cancellation token is not passed on.
        /// </summary>
        private async Task issueReceiptAsync(int invoiceId, CancellationToken ct)
        {
            var invoice = await invoiceRepository.SelectWithReceiptsByIdAsync(invoiceId);
            await receiptService.IssueAsync(invoice);
        }

        private async Task checkReceiptsAsync(CancellationToken ct)
        {
            // With either billing or receipts disabled, nothing is fetched and the recurring entry
            // is set to a daily 01:00 run, so the job is still revisited once a day instead of
            // being dropped.
            if (!billingConfig.Value.Enabled || !receiptConfig.Enabled)
            {
                RecurringJob.AddOrUpdate<IReceiptGatewayJob>(RecurringJobs.FetchReceipts.ToString(), j => j.RunCheckReceipts(JobCancellationToken.Null), Cron.Daily(1));
                return;
            }

            // Local calendar date, compared against the date part of FetchDateUtc; a receipt last
            // fetched on any earlier date counts as due again.
            var today = DateTimeOffset.Now.Date;

            var businessHourCheck = businessHoursConfig.IsNowBusinessHour();
            var numberOfJobsProcess = businessHourCheck ? numberOfJobsOnBusinessHours : numberOfJobsNotOnBusinessHours;

            // Pending receipts that were never fetched or were last fetched before today, oldest
            // fetch first, loaded with their Invoice and capped at the batch size. For example,
            // with 150 due receipts outside business hours, 100 are handled now and the rest on a
            // later run.
            var receipts = await dbContext.Receipts
                                        .Where(r => !string.IsNullOrEmpty(r.PendingActionCode) && (r.FetchDateUtc == null || r.FetchDateUtc.Value.Date < today))
                                        .Include(r => r.Invoice)
                                        .OrderBy(r => r.FetchDateUtc)
                                        .Take(numberOfJobsProcess)
                                        .ToListAsync();

            foreach (var receipt in receipts)
            {
                try
                {
                    await receiptService.FetchAsync(receipt);
                }
                catch (Exception e)
                {
                    // A failed fetch is logged and the loop moves on. SaveChangesAsync first
                    // persists whatever the context is tracking at that point, so one failing
                    // receipt does not stop the rest of the batch.
                    await dbContext.SaveChangesAsync();
                    logger.LogError(EventIds.CheckReceiptJobFailed, e, "An error occurred while trying to fetch receipt {ReceiptId}", receipt.Id);
                }
            }

            string cron;
            // A non-empty batch means more may be waiting, so the next run is set for five minutes
            // later; an empty one backs off to daily at 01:00.
            if (receipts.Any())
            {
                logger.LogInformation("{ReceiptCount} jobs were enqueued to fetch receipts", receipts.Count);
                cron = "*/5 * * * *";
            }
            else
            {
                logger.LogInformation("No receipt to fetch was found, this job will run again after a long period");
                cron = Cron.Daily(1);
            }

            RecurringJob.AddOrUpdate<IReceiptGatewayJob>(RecurringJobs.FetchReceipts.ToString(), j => j.RunCheckReceipts(JobCancellationToken.Null), cron);
        }
    }

}
