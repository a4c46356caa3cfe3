/*
 * Runs the Hangfire background work that keeps gateway invoices in sync with the payment gateway
 * and charges or reminds customers when an invoice falls due. Each public Run method passes a
 * private worker to the base RunAsync, together with a job name and the Hangfire cancellation
 * token. The recurring sweep picks gateway invoices that are not in a final state and were not
 * fetched today, and refreshes each one. For each due invoice it enqueues
 * RunChargeInvoiceOrNotify, plus any notification and receipt jobs. It then reschedules itself
 * every five minutes or daily at 01:00, depending on whether work was found. Changes made through
 * the shared dbContext are persisted by the SaveChangesAsync calls here.
 */
using Hangfire;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Jobs
{
    public class PaymentGatewayJob : BaseJob, IPaymentGatewayJob
    {
        private readonly AppDbContext dbContext;
        private readonly PaymentService paymentService;
        private readonly GatewayCustomerService gatewayCustomerService;
        private readonly GatewayInvoiceService gatewayInvoiceService;
        private readonly GatewayInvoiceRepository gatewayInvoiceRepository;
        private readonly PaymentGatewayService paymentGatewayService;
        private readonly GatewayCustomerRepository gatewayCustomerRepository;
        private readonly NotificationService notificationService;
        private readonly InvoiceRepository invoiceRepository;
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly ITimeService timeService;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly ILogger<PaymentGatewayJob> logger;
        private readonly InvoiceService invoiceService;
        private readonly IJobScheduler jobScheduler;
        private readonly AppGeneralConfig appGeneralConfig;
        private readonly BusinessHoursConfig businessHoursConfig;
        private readonly PaymentGatewayConfig paymentGatewayConfig;

        /// <summary>
        /// Caps on how many gateway invoices one sweep refreshes: 20 while business hours are in
        /// effect, 100 outside them, so heavier batches run when load is lower.
        /// </summary>
        private readonly int numberOfJobsOnBusinessHours = 20;
        private readonly int numberOfJobsNotOnBusinessHours = 100;

        public PaymentGatewayJob(
          ILoggerFactory loggerFactory,
          IExecutionLocator executionLocator,
          AppDbContext dbContext,
          PaymentService paymentService,
          GatewayCustomerService gatewayCustomerService,
          GatewayInvoiceService gatewayInvoiceService,
          GatewayInvoiceRepository gatewayInvoiceRepository,
          PaymentGatewayService paymentGatewayService,
          GatewayCustomerRepository gatewayCustomerRepository,
          NotificationService notificationService,
          IOptions<BusinessHoursConfig> businessHoursConfig,
          IOptions<AppGeneralConfig> appGeneralConfig,
          IOptions<PaymentGatewayConfig> paymentGatewayConfig,
          InvoiceRepository invoiceRepository,
          IOptions<BillingConfig> billingConfig,
          ITimeService timeService,
          IOptions<GeneralConfig> generalConfig,
          ILogger<PaymentGatewayJob> logger,
          InvoiceService invoiceService,
          IJobScheduler jobScheduler
          ) : base(loggerFactory, executionLocator)
        {
            this.dbContext = dbContext;
            this.paymentService = paymentService;
            this.gatewayCustomerService = gatewayCustomerService;
            this.gatewayInvoiceService = gatewayInvoiceService;
            this.gatewayInvoiceRepository = gatewayInvoiceRepository;
            this.paymentGatewayService = paymentGatewayService;
            this.gatewayCustomerRepository = gatewayCustomerRepository;
            this.notificationService = notificationService;
            this.invoiceRepository = invoiceRepository;
            this.billingConfig = billingConfig;
            this.timeService = timeService;
            this.generalConfig = generalConfig;
            this.logger = logger;
            this.invoiceService = invoiceService;
            this.jobScheduler = jobScheduler;
            // These three options are unwrapped once here, while billingConfig is kept as IOptions
            // and read through Value on each sweep.
            this.appGeneralConfig = appGeneralConfig.Value;
            this.businessHoursConfig = businessHoursConfig.Value;
            this.paymentGatewayConfig = paymentGatewayConfig.Value;
        }

        public async Task RunChargeInvoiceOrNotify(int invoiceId, IJobCancellationToken jct)
        {
            await RunAsync(nameof(RunChargeInvoiceOrNotify), jct, async ct =>
            {
                await chargeInvoiceOrNotifyAsync(invoiceId, ct);
            });
        }

        public async Task RunCheckGatewayInvoice(IJobCancellationToken jct)
        {
            await RunAsync(nameof(RunCheckGatewayInvoice), jct, async ct =>
            {
                await checkGatewayInvoicesAsync(ct);
            });
        }

        public async Task RunFetchGatewayInvoice(Guid gatewayInvoiceId, IJobCancellationToken jct)
        {
            await RunAsync(nameof(RunFetchGatewayInvoice), jct, async ct =>
            {
                await fetchGatewayInvoiceAsync(gatewayInvoiceId, ct);
            });
        }

        private async Task fetchGatewayInvoiceAsync(Guid gatewayInvoiceId, CancellationToken ct)
        {
            // The loaded entity is tracked by dbContext, so SaveChangesAsync below persists
            // whatever the gateway service changed on it.
            var gatewayInvoice = await gatewayInvoiceRepository.SelectByIdAsync(gatewayInvoiceId);
            await paymentGatewayService.FetchInvoiceAndPaymentAsync(gatewayInvoice);
            await dbContext.SaveChangesAsync();
        }

        private async Task chargeInvoiceOrNotifyAsync(int invoiceId, CancellationToken ct)
        {
            var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAndOwnerAsync(invoiceId);
            // A card comes back only when an autocharge payment applies to this invoice; otherwise
            // the customer gets a reminder instead of a charge.
            var creditcard = await gatewayInvoiceService.GetCreditcardIfExistsAutochargePaymentForInvoiceAsync(invoice);
            if (creditcard is not null)
            {
                var gatewayCustomer = creditcard.GatewayCustomer;
                try
                {
                    // Charge the invoice using the Creditcard
                    var gatewayInvoice = await gatewayInvoiceService.GetOrCreateAsync(invoice, null, true);
                    await paymentService.ChargeInvoiceWithCreditcardAsync(gatewayInvoice, gatewayCustomer, creditcard);
                }
                catch (Exception ex)
                {
                    // The null-conditional on gatewayCustomer keeps this log call working even if
                    // the card carries no customer.
                    logger.LogError(EventIds.PaymentGatewayJobRunChargeEnqueuedTokenJobFailed, ex, $"An error occurred while trying to charge the invoice {invoiceId} for Customer {gatewayCustomer?.Id}");
                    // The exception is not rethrown, so the Hangfire job finishes as succeeded and
                    // is not retried; the customer is told the charge failed instead.
                    await notificationService.NotifyInvoiceChargeFailedAsync(invoice);
                }
            }
            else
            {
                // If no card was found, notity the user.
                await notificationService.NotifyInvoiceReminderAsync(invoice);
            }
        }

        private async Task checkGatewayInvoicesAsync(CancellationToken ct)
        {
            // With billing or the gateway disabled nothing is fetched, and the recurring job is
            // reset to the daily 01:00 schedule so it stops polling every five minutes but still
            // rechecks the flags.
            if (!billingConfig.Value.Enabled || !paymentGatewayConfig.Enabled)
            {
                // Schedule the next run in one day if the job could not be run.
                RecurringJob.AddOrUpdate<IPaymentGatewayJob>(RecurringJobs.FetchInvoices.ToString(), j => j.RunCheckGatewayInvoice(JobCancellationToken.Null), /*every day at 01:00*/ "0 1 * * *");
                return;
            }

            // The calendar date in the configured default time zone; it drives both the fetch
            // filter and the due-date check.
            var today = timeService.GetDateNow().ToDefaultTimeZone(generalConfig).Date;

            var finalStates = new List<GatewayInvoiceStatus> {
                GatewayInvoiceStatus.Authorized,
                GatewayInvoiceStatus.DECLINED,
                GatewayInvoiceStatus.Canceled
            };
            // The query filters on the stored StatusCode column, so the enum values are turned
            // into their codes for the Contains check.
            var finalStateCodes = finalStates.ConvertAll(t => t.GetCode());

            var limit = businessHoursConfig.IsNowBusinessHour() ? numberOfJobsOnBusinessHours : numberOfJobsNotOnBusinessHours;
            // Picks non-final gateway invoices that were never fetched or were last fetched before
            // today, earliest fetch date first. It loads the invoice, subscription and owner that
            // the refresh and notifications use.
            var unfetchedInvoices = await dbContext.GatewayInvoices
                .Where(i => !finalStateCodes.Contains(i.StatusCode) &&
                    (i.FetchDateUtc == null || i.FetchDateUtc.Value.Date < today)
                )
                .Include(i => i.Invoice)
                .ThenInclude(i => i.Subscription)
                .ThenInclude(s => s.Owner)
                .OrderBy(i => i.FetchDateUtc)
                .Take(limit) // Maximum number of invoices to update per iteration
                .ToListAsync();

            foreach (var gatewayInvoice in unfetchedInvoices)
            {
                try
                {
                    var invoice = gatewayInvoice.Invoice;
                    // Refreshes the invoice from the gateway and returns the notification jobs to
                    // enqueue, plus a flag telling whether a receipt should be issued.
                    var (notifications, sendReceipt) = await gatewayInvoiceService.FetchInvoiceAndConfirmPaymentAsync(gatewayInvoice);

                    // A charge job is enqueued only if the status is still non-final after the
                    // refresh, the due date has been reached and no charge job is recorded yet. A
                    // null DueDate makes the comparison false, so no charge is made. Example: due
                    // on the 10th, swept on the 10th, no job id, so one job is enqueued. Its
                    // stored id blocks a second one on later sweeps.
                    if (!finalStates.Contains(gatewayInvoice.Status) &&
                        today >= invoice.DueDate?.Date &&
                        invoice.ChargeInvoiceJobId is null)
                    {
                        // Verify if it should charge the invoice
                        invoice.ChargeInvoiceJobId = jobScheduler.Enqueue<IPaymentGatewayJob>(j => j.RunChargeInvoiceOrNotify(invoice.Id, JobCancellationToken.Null));
                        // Saved at once, so the job id is persisted even if a later step for this
                        // invoice throws.
                        await dbContext.SaveChangesAsync();
                    }

                    // Each notification is a job of its own, handed to the scheduler one at a
                    // time.
                    notifications.ForEach(n => jobScheduler.Enqueue(n));

                    // Send the receipt if he payment was confirmed during the call
                    if (sendReceipt)
                    {
                        // Enqueue the job to send the receipt in background
                        jobScheduler.Enqueue<IReceiptGatewayJob>(j => j.RunIssueReceipt(gatewayInvoice.InvoiceId, JobCancellationToken.Null));
                    }
                }
                catch (Exception ex)
                {
                    // The catch is per invoice, so one failure is logged and the loop moves on to
                    // the rest of the batch.
                    logger.LogError(EventIds.CheckInvoiceJobFailed, ex, $"An error occurred while trying to fetch invoice");
                }
            }

            var cronOptions = "";
            // If anything was found, the sweep repeats every five minutes so a backlog drains in
            // batches. For example, 130 pending invoices outside business hours take 100 now and
            // leave the rest for a later run. An empty sweep drops back to once a day.
            if (unfetchedInvoices.Any())
            {
                logger.LogInformation($"{unfetchedInvoices.Count} jobs were enqueued to fetch invoices");
                cronOptions = "*/5 * * * *"; // Check every 5 minutes
            }
            else
            {
                logger.LogInformation("No invoice to fetch was found, this job will run again after a long period");
                cronOptions = "0 1 * * *"; // Check in 1 day
            }

            // AddOrUpdate with the same recurring-job id replaces the existing schedule rather
            // than adding a second recurring job.
            RecurringJob.AddOrUpdate<IPaymentGatewayJob>(RecurringJobs.FetchInvoices.ToString(), j => j.RunCheckGatewayInvoice(JobCancellationToken.Null), cronOptions);
        }

        public async Task RunFetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes type, string gatewayInvoiceKey, IJobCancellationToken jct)
        {
            await RunAsync(nameof(RunChargeInvoiceOrNotify), jct, async ct =>
            {
                await fetchInvoiceAndConfirmPaymentAsync(type, gatewayInvoiceKey, ct);
            });
        }

        /// <summary>
        /// Looks the invoice up by gateway type and the gateway's own key rather than by database
        /// id. Nothing is saved here, so persisting is left to the service being called.
        /// </summary>
        private async Task fetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes type, string gatewayInvoiceKey, CancellationToken ct)
        {
            logger.LogInformation("Fetch invoice and confirm payment for gateway invoice " + gatewayInvoiceKey);

#pragma warning disable CS0612 // Type or member is obsolete
            await gatewayInvoiceService.FetchInvoiceAndConfirmPaymentAsync(type, gatewayInvoiceKey);
#pragma warning restore CS0612 // Type or member is obsolete
        }

        public async Task RunRetryGenerateGatewayInvoicesAsync(List<int> ids, IJobCancellationToken jct)
        {
            await RunAsync(nameof(RunRetryGenerateGatewayInvoicesAsync), jct, async ct =>
            {
                await runRetryGenerateGatewayInvoicesAsync(ids, jct);
            });
        }

        /// <summary>
        /// Hands the whole list of invoice ids to InvoiceService in a single call.
        /// </summary>
        private async Task runRetryGenerateGatewayInvoicesAsync(List<int> ids, IJobCancellationToken jct)
        {
            await invoiceService.RetryGenerateGatewayInvoicesAsync(ids);
        }
    }
}
