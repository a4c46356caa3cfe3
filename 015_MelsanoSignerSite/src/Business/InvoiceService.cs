/*
 * Manages the monthly invoices of subscriptions: it finds or creates the invoice for a year and
 * month, adds transactions to it while it is open, and closes it. IncrementTransactionsAsync keeps
 * running per-type counts and the invoice value up to date and enforces billing limits.
 * CloseInvoiceAsync recounts transactions from the database, prices them through
 * calculateTransactionsValue, applies subscription credits, stores a JSON details snapshot in blob
 * storage and, for prepaid plans, opens the next month's invoice with its plan charge. Gateway
 * invoices come from generateGatewayInvoiceAsync: CloseInvoiceAsync enqueues a job for this, while
 * EmitGatewayInvoiceAsync and RetryGenerateGatewayInvoicesAsync call it directly. Notification and
 * webhook jobs are queued only after the related changes are saved, and read methods give live
 * totals for invoices without a snapshot and the stored snapshot otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business
{
    public partial class InvoiceService
    {
        /// <summary>
        /// Collaborators supplied by dependency injection; the class holds no mutable state of its
        /// own, so entity changes made by its methods last only once dbContext.SaveChangesAsync
        /// runs, either here or in the caller.
        /// </summary>
        private readonly AppDbContext dbContext;
        private readonly BusinessService business;
        private readonly BillingService billingService;
        private readonly InvoiceRepository invoiceRepository;
        private readonly ExceptionBuilder exception;
        private readonly BlobStorage blobStorage;
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly NotificationService notificationService;
        private readonly SettingService settingService;
        private readonly SubscriptionService subscriptionService;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;
        private readonly GatewayInvoiceService gatewayInvoiceService;
        private readonly ILogger<InvoiceService> logger;
        private readonly PaymentGatewayService paymentGatewayService;
        private readonly GatewayCustomerRepository gatewayCustomerRepository;
        private readonly GatewayCustomerService gatewayCustomerService;
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly ITimeService timeService;
        private readonly BillingPlanRepository billingPlanRepository;
        private readonly ModelConverter mc;
        private readonly ChargeRepository chargeRepository;
        private readonly IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig;
        private readonly IOptions<IuguConfig> iuguConfig;
        private readonly IJobScheduler jobScheduler;

        public InvoiceService(
            AppDbContext dbContext,
            BusinessService business,
            BillingService billingService,
            InvoiceRepository invoiceRepository,
            ExceptionBuilder exception,
            BlobStorage blobStorage,
            IAccessTicketProvider accessTicketProvider,
            NotificationService notificationService,
            SettingService settingService,
            SubscriptionService subscriptionService,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<PaymentGatewayConfig> paymentGatewayConfig,
            GatewayInvoiceService gatewayInvoiceService,
            ILogger<InvoiceService> logger,
            PaymentGatewayService paymentGatewayService,
            GatewayCustomerRepository gatewayCustomerRepository,
            GatewayCustomerService gatewayCustomerService,
            IOptions<BillingConfig> billingConfig,
            ITimeService timeService,
            BillingPlanRepository billingPlanRepository,
            ModelConverter mc,
            ChargeRepository chargeRepository,
            IOptions<Spa.Engine.Configuration.GeneralConfig> generalConfig,
            IOptions<IuguConfig> iuguConfig,
            IJobScheduler jobScheduler)
        {
            this.dbContext = dbContext;
            this.business = business;
            this.billingService = billingService;
            this.invoiceRepository = invoiceRepository;
            this.exception = exception;
            this.blobStorage = blobStorage;
            this.accessTicketProvider = accessTicketProvider;
            this.notificationService = notificationService;
            this.settingService = settingService;
            this.subscriptionService = subscriptionService;
            this.appGeneralConfig = appGeneralConfig;
            this.paymentGatewayConfig = paymentGatewayConfig;
            this.gatewayInvoiceService = gatewayInvoiceService;
            this.logger = logger;
            this.paymentGatewayService = paymentGatewayService;
            this.gatewayCustomerRepository = gatewayCustomerRepository;
            this.gatewayCustomerService = gatewayCustomerService;
            this.billingConfig = billingConfig;
            this.timeService = timeService;
            this.billingPlanRepository = billingPlanRepository;
            this.mc = mc;
            this.chargeRepository = chargeRepository;
            this.generalConfig = generalConfig;
            this.iuguConfig = iuguConfig;
            this.jobScheduler = jobScheduler;
        }

        /// <summary>
        /// Get a invoice for the subscription by year and month
        /// </summary>
        /// <param name="month">Month</param>
        /// <param name="year">Year</param>
        /// <param name="subId">Subscription id</param>
        public async Task<Invoice?> GetAsync(int year, int month, Guid subId)
        {
            // Local holds the entities this context already tracks, including added ones not yet
            // saved, so a lookup within the same unit of work finds an invoice before any database
            // round trip.
            Invoice? invoice = dbContext.Invoices.Local.Where(i => i.SubscriptionId == subId && i.Month == month && i.Year == year).FirstOrDefault();
            // Falls back to the database only when the change tracker has no match; the result is
            // still null when neither has one.
            if (invoice == null)
                invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(year, month, subId);

            return invoice;
        }

        /// <summary>
        /// Get or create if not exists a invoice for the subscription by year and month
        /// </summary>
        /// <param name="month">Month</param>
        /// <param name="year">Year</param>
        /// <param name="sub">Subscription</param>
        public async Task<Invoice> GetOrCreateAsync(int year, int month, Subscription sub)
        {
            // The repository's Create runs only when no invoice exists for that year, month and
            // subscription; this method does not save, so the caller's SaveChangesAsync persists a
            // newly created invoice.
            var invoice = await GetAsync(year, month, sub.Id)
                            ?? invoiceRepository.Create(year, month, sub);

            return invoice;
        }

        /// <summary>
        /// Closes the invoice
        /// </summary>
        /// <param name="invoice">Invoice</param>
        public async Task CloseInvoiceAsync(Invoice invoice)
        {
            // Only an Open invoice can be closed; a second close of the same invoice fails here
            // before anything is changed.
            if (invoice.Status != InvoiceStatus.Open)
            {
                throw new Exception("The invoice isn't open");
            }

            Subscription subscription = invoice.Subscription;

            BillingPlan plan = await billingService.GetSubscriptionActiveBillingPlanAsync(subscription);

            SubscriptionBillingSettingsDto billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(subscription);

            // Rebuilds InvoiceTotals from the stored transactions so the close prices the real
            // counts rather than the running counters kept by IncrementTransactionsAsync.
            await updateInvoiceTotalsAsync(invoice);

            // One priced entry per transaction type; the same list feeds the invoice value below
            // and the details snapshot stored later.
            List<InvoiceTotalModel> invoiceTotalsValue = calculateTransactionsValue(invoice, billingSettings.PriceTable);

            bool invoiceValueChanged = false;
            // Postpaid plans bill usage only, so the value is the sum of the priced transaction
            // types.
            if (!plan.IsPrepaid)
            {
                invoice.Value = invoiceTotalsValue.Sum(t => t.Value);
                invoiceValueChanged = true;
            }
            else
            {
                // For prepaid plans the usage sum is the overuse on top of the plan, kept apart
                // from the plan charges.
                decimal nextInvoiceAdditionalCharges = invoiceTotalsValue.Sum(t => t.Value);
                decimal chargesValue = await chargeRepository.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id);
                // LastAmountPaidForPlan of zero means nothing was paid upfront for the plan, so
                // charges and overuse are billed together now; otherwise the invoice is marked
                // Paid and the overuse moves to NextInvoiceAdditionalCharges, which
                // createNextInvoiceAsync turns into an additional charge on the next invoice.
                if (invoice.LastAmountPaidForPlan == 0)
                {
                    //Add the additional (overuse) charges (or default) to the same invoice
                    invoice.Value = chargesValue + nextInvoiceAdditionalCharges;
                    invoiceValueChanged = true;
                }
                else
                {
                    invoice.Status = InvoiceStatus.Paid;
                    invoice.Value = chargesValue;
                    invoice.NextInvoiceAdditionalCharges = nextInvoiceAdditionalCharges;
                }
            }

            // Credits apply only when the value was recomputed as billable (postpaid, or prepaid
            // with nothing paid yet) and is positive; the already-paid prepaid branch keeps its
            // credits for the next invoice.
            if (invoiceValueChanged && invoice.Value > 0)
            {
                // Use subscription credits
                if (subscription.BillingCredits > 0)
                {
                    // Uses as much credit as the value allows: value 100 with credits 30 gives
                    // value 70 and credits 0; value 20 with credits 50 gives value 0 and credits
                    // 30.
                    var deductValue = Math.Min(invoice.Value, subscription.BillingCredits);
                    invoice.UsedBillingCredits += deductValue;
                    subscription.BillingCredits -= deductValue;
                    invoice.Value -= deductValue;
                    business.AddEntityEvent(EventTypes.InvoiceReceiveBillingCredits, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier, deductValue.ToString());
                }
            }

            // The snapshot must be written while invoiceTotalsValue still holds the priced totals,
            // because InvoiceTotals is cleared a few lines later and readers switch to this blob
            // once DetailsJsonStorageId is set.
            invoice.DetailsJsonStorageId = await generateInvoiceDetailsAsync(invoiceTotalsValue, subscription, billingSettings.PriceTable, plan.IsPrepaid);

            // A value below MinInvoiceValue is treated as paid only while the gateway is enabled,
            // and a status already set to Paid stays Paid; e.g. with a minimum of 5 a value of 3
            // closes as Paid, a value of 8 as Pending.
            invoice.Status = (invoice.Value < paymentGatewayConfig.Value.MinInvoiceValue && paymentGatewayConfig.Value.Enabled) || invoice.Status == InvoiceStatus.Paid
                ? InvoiceStatus.Paid
                : InvoiceStatus.Pending;

            // Runs after the final status is set, so the block check sees whether this invoice was
            // left Pending.
            await gatewayInvoiceService.UpdateSubscriptionBlockStatusAsync(billingSettings, invoice);

            // Cascade delete of invoice transactions (It's one to one relation)
            invoice.InvoiceTotals = new();

            // Recorded before the save below so the closing event is part of the same save as the
            // status change when AddEntityEvent writes through the context.
            business.AddEntityEvent(EventTypes.InvoiceClosed, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier);

            Invoice? newInvoice = null;
            // Only prepaid plans open the next month's invoice at close time;
            // createNextInvoiceAsync returns null when billing is disabled or the subscription is
            // blocked.
            if (plan.IsPrepaid)
            {
                newInvoice = await createNextInvoiceAsync(invoice, plan);
            }

            // Persists the closed invoice, the cleared totals, credit changes and any next invoice
            // with its charges in one save.
            await dbContext.SaveChangesAsync();

            // The next invoice may have been created in this call, so its credit event is raised
            // only after it has been saved.
            if (newInvoice != null && newInvoice.UsedBillingCredits > 0)
            {
                business.AddEntityEvent(EventTypes.InvoiceReceiveBillingCredits, EntityTypes.Invoice, newInvoice.Id, newInvoice.SubscriptionSpecifier, newInvoice.UsedBillingCredits.ToString());
            }

            // Picks which invoice, if any, the gateway must bill; when one is found its
            // notification waits for the gateway invoice instead of going out here.
            Invoice? invoiceNeedingGatewayInvoice = getInvoiceNeedingGatewayInvoice(invoice, newInvoice, plan);
            if (invoiceNeedingGatewayInvoice != null)
            {
                // Persist invoice first, then enqueue a dedicated job to create the gateway invoice.
                // Notification of the open invoice is delayed until the gateway invoice is ready.
                await dbContext.SaveChangesAsync();
                // The job receives only the invoice Id and a null cancellation token, so it has to
                // reload the invoice from the database, which is why the save above comes first.
                jobScheduler.Enqueue<IGenerateGatewayInvoiceJob>(j => j.RunAsync(invoiceNeedingGatewayInvoice.Id, Hangfire.JobCancellationToken.Null));
            }
            else
            {
                //Get invoice notifications and schedule notifications
                List<Notification> notifications = await notificationService.NotifyInvoiceAsync(newInvoice ?? invoice);
                dbContext.Notifications.AddRange(notifications);
                // Notifications are saved before they are enqueued so each scheduled job refers to
                // a stored row.
                await dbContext.SaveChangesAsync();
                notifications.ForEach(n => jobScheduler.Enqueue(n));
            }

            // The webhook job is queued only when a webhook settings blob id is configured; it
            // runs whichever branch above was taken.
            var webhookSettingsJson = await settingService.GetValueAsync<string>(Constants.Settings.BillingWebhookSettingsJsonStorageId);
            if (!string.IsNullOrEmpty(webhookSettingsJson))
            {
                jobScheduler.Enqueue<IWebhookJob>(j => j.RunInvoiceClosedAsync(invoice.Id, Hangfire.JobCancellationToken.Null));
            }
        }

        /// <summary>
        /// Returns null when the gateway is disabled. Postpaid: the closed invoice, but only if it
        /// ended Pending (Paid ones below the minimum are skipped). Prepaid: the next invoice, but
        /// only if it exists and its value reaches MinInvoiceValue, e.g. minimum 5 and value 42
        /// returns it, value 0 after credits returns null.
        /// </summary>
        private Invoice? getInvoiceNeedingGatewayInvoice(Invoice invoice, Invoice? newInvoice, BillingPlan plan)
        {
            if (!paymentGatewayConfig.Value.Enabled)
            {
                return null;
            }

            if (!plan.IsPrepaid)
            {
                // Postpaid: the just-closed invoice will be billed
                return invoice.Status == InvoiceStatus.Pending ? invoice : null;
            }

            // Prepaid: the new open invoice (if any) will be billed
            return newInvoice != null && newInvoice.Value >= paymentGatewayConfig.Value.MinInvoiceValue
                ? newInvoice
                : null;
        }

        /// <summary>
        /// Due date is today's date in the default time zone at midnight plus InvoiceDueDays; e.g.
        /// 5 due days on the 10th gives the 15th.
        /// </summary>
        private DateTime getDueDate()
        {
            var dueDays = paymentGatewayConfig.Value.InvoiceDueDays;
            return timeService.GetDateNow().ToDefaultTimeZone(generalConfig).Date.AddDays(dueDays);
        }

        private async Task generateGatewayInvoiceAsync(Invoice invoice, BillingPlanPriceModel? billingPlanPrice = null)
        {
            // DueDate is set even when no gateway invoice is created below, because the assignment
            // comes before the customer check.
            invoice.DueDate = getDueDate();

            GatewayCustomer? gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(invoice.SubscriptionId);
            // Without a registered gateway customer carrying a key the method does nothing more;
            // callers detect this by finding no pending gateway invoice afterwards.
            if (!string.IsNullOrEmpty(gatewayCustomer?.GatewayCustomerKey))
            {
                try
                {
                    // The invoice takes the customer's default payment method before the gateway
                    // call, so it is set even if that call fails.
                    invoice.SelectedPaymentMethod = gatewayCustomer.DefaultPaymentMethodType;
                    await gatewayInvoiceService.GetOrCreateAsync(invoice, gatewayCustomer, billingPlanPrice: billingPlanPrice);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Error creating invoice {InvoiceId} on gateway", invoice.Id);
                    // Rethrows after logging: EmitGatewayInvoiceAsync lets the error reach its
                    // caller, while RetryGenerateGatewayInvoicesAsync catches it per invoice.
                    throw;
                }
            }
        }

        /// <summary>
        /// Generates the gateway invoice for an invoice that was left without one.
        /// Reloads the invoice with its GatewayInvoices and skips when a pending one already exists.
        /// </summary>
        public async Task EmitGatewayInvoiceAsync(int invoiceId, CancellationToken ct = default)
        {
            // With the gateway disabled there is nothing to emit, so the call only logs and
            // returns without touching the invoice.
            if (!paymentGatewayConfig.Value.Enabled)
            {
                logger.LogWarning("Payment gateway is disabled; cannot emit gateway invoice for invoice {InvoiceId}", invoiceId);
                return;
            }

            var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAndOwnerAsync(invoiceId);
            // Guards against duplicate emission when the job runs more than once for the same
            // invoice.
            if (invoiceRepository.GetPendingGatewayInvoice(invoice) != null)
            {
                logger.LogInformation("Invoice {InvoiceId} already has a pending gateway invoice; skipping emission", invoice.Id);
                return;
            }

            // May be null when the invoice has no plan charge, in which case the gateway invoice
            // is created without plan price details.
            var billingPlanPrice = await buildBillingPlanPriceFromChargesAsync(invoice);

            await generateGatewayInvoiceAsync(invoice, billingPlanPrice);
            // Saves DueDate, the selected payment method and any gateway invoice before deciding
            // whether to notify.
            await dbContext.SaveChangesAsync(ct);

            // Checked again after generation because a subscription without a gateway customer
            // leaves the invoice without a pending gateway invoice.
            if (invoiceRepository.GetPendingGatewayInvoice(invoice) == null)
            {
                logger.LogWarning("No gateway invoice was created for invoice {InvoiceId} (subscription has no registered gateway customer)", invoice.Id);
                return;
            }

            // This is the notification CloseInvoiceAsync deferred; it is saved first and enqueued
            // afterwards, the same order used there.
            var notifications = await notificationService.NotifyInvoiceAsync(invoice);
            dbContext.Notifications.AddRange(notifications);
            await dbContext.SaveChangesAsync(ct);
            notifications.ForEach(n => jobScheduler.Enqueue(n));
        }

        /// <summary>
        /// Rebuilds the BillingPlanPriceModel from persisted charges.
        /// Returns null when the invoice has no billing plan charge.
        /// </summary>
        private async Task<BillingPlanPriceModel?> buildBillingPlanPriceFromChargesAsync(Invoice invoice)
        {
            // Loads all charges of the invoice at once; the plan and additional-charge entries are
            // picked from this list in memory.
            var charges = await dbContext.Charges
                .Where(c => c.InvoiceId == invoice.Id)
                .ToListAsync();

            // Find takes the first plan charge in list order when more than one exists.
            var billingPlanCharge = charges.Find(c => c.Type == ChargeTypes.BillingPlan);

            if (billingPlanCharge == null)
            {
                return null;
            }

            // Missing additional charges count as zero.
            var additionalCharges = charges.Find(c => c.Type == ChargeTypes.AdditionalCharges)?.Value ?? 0m;

            // FirstAsync throws when the plan referenced by the charge no longer exists, so
            // emission fails rather than billing without a plan.
            var billingPlan = await dbContext.BillingPlans.FirstAsync(b => b.Id == billingPlanCharge.EntityId);

            // Price and Total both use the invoice value, which is already net of any credits
            // used, so the gateway bills the invoice amount rather than the plan list price.
            return new BillingPlanPriceModel
            {
                Id = billingPlan.Id,
                Name = billingPlan.Name,
                Price = invoice.Value,
                AdditionalCharges = additionalCharges,
                Total = invoice.Value
            };
        }

        private async Task<string> generateInvoiceDetailsAsync(List<InvoiceTotalModel> totals, Subscription invoiceSubscription, List<TransactionPriceModel> priceTable, bool hasPrepaidPlan)
        {
            // A fresh GUID per close means every close writes a new blob instead of overwriting an
            // earlier snapshot.
            var storageId = Guid.NewGuid().ToString();

            // Billing information is captured at close time, so later edits to the subscription's
            // billing data do not change a closed invoice's details.
            var json = new InvoiceDetailsDto
            {
                Totals = totals,
                Information = await subscriptionService.GetBillingInformationAsync(invoiceSubscription),
                PriceTable = priceTable,
                HasPrepaidPlan = hasPrepaidPlan
            }.Serialize();

            await blobStorage.PutAsync(BlobStorageFolders.InvoiceDetailsJson, storageId, json);

            return storageId;
        }

        private async Task updateInvoiceTotalsAsync(Invoice invoice)
        {
            //When the subscription trial upon with a transaction in trial, the trial transactions are added when creating the invoice
            bool isTrial = invoice.Subscription.TrialUntilDate != null && new DateTimeOffset(invoice.Year, invoice.Month, 1, 23, 59, 59, TimeSpan.Zero) < invoice.Subscription.TrialUntilDate;
            // The query stays deferred, so the trial split below adds filters before anything runs
            // against the database.
            IQueryable<Transaction> transactions = dbContext.Transactions
                    .Where(t => t.InvoiceId == invoice.Id);

            // isTrial compares the last second of the first day of the invoice month (UTC) with
            // TrialUntilDate; e.g. a trial ending on day 15 of that month is later, so
            // transactions up to TrialUntilDateUtc are counted as trial and the rest as billable.
            Dictionary<TransactionTypes, InvoiceTotal>? trialTransactionsDict = null;
            if (isTrial)
            {
                trialTransactionsDict = await getTotalsDictionaryAsync(transactions.Where(t => t.DateUtc <= invoice.Subscription.TrialUntilDateUtc));
                transactions = transactions.Where(t => t.DateUtc > invoice.Subscription.TrialUntilDateUtc);
            }

            // Holds the billable counts only: after the trial split it covers transactions after
            // TrialUntilDateUtc, otherwise all of the invoice's transactions.
            Dictionary<TransactionTypes, InvoiceTotal> totalsDict = await getTotalsDictionaryAsync(transactions);

            if (trialTransactionsDict != null)
            {
                foreach (var type in trialTransactionsDict.Keys)
                {
                    // A type seen only during the trial still gets an entry, with Total 0, so its
                    // trial count is kept.
                    if (!totalsDict.ContainsKey(type))
                    {
                        totalsDict[type] = new InvoiceTotal()
                        {
                            TransactionType = type
                        };
                    }
                    // Trial counts go to TotalInTrialPeriod, which calculateTransactionsValue
                    // copies but never prices.
                    totalsDict[type].TotalInTrialPeriod = trialTransactionsDict[type].Total;
                }
            }

            // Replaces the whole collection, discarding the counts built up by
            // IncrementTransactionsAsync.
            invoice.InvoiceTotals = totalsDict.Select(d => d.Value).ToList();
        }

        /// <summary>
        /// Counts the transactions of each type: one total per type present, its Total the count.
        /// </summary>
        private static async Task<Dictionary<TransactionTypes, InvoiceTotal>> getTotalsDictionaryAsync(IQueryable<Transaction> transactions)
        {
            // Grouping and counting run in the database on the stored type code; decoding to the
            // enum happens in memory afterwards.
            var counts = await transactions.GroupBy(t => t.TypeCode).Select(g => new { TypeCode = g.Key, Count = g.Count() }).ToListAsync();
            // Each distinct type code becomes one key; an empty query gives an empty dictionary.
            return counts.ToDictionary(
                c => Melsano.Spa.Engine.EnumEncoding.GetValue<TransactionTypes>(c.TypeCode),
                c => new InvoiceTotal { TransactionType = Melsano.Spa.Engine.EnumEncoding.GetValue<TransactionTypes>(c.TypeCode), Total = c.Count });
        }

        /// <summary>
        /// Generates a download ticket for the invoice payment method file
        /// </summary>
        /// <param name="invoiceId">Id of the invoice</param>
        /// <param name="paymentMethod">Payment method</param>
        /// <returns>Download address</returns>
        public string GeneratePaymentMethodDownloadTicket(int invoiceId, PaymentMethodTypes paymentMethod)
        {
            // Only bank slip and PIX have download endpoints; any other method raises the
            // PaymentMethoNotEnabled API error.
            var path = paymentMethod switch
            {
                PaymentMethodTypes.BankSlip => $"/api/invoices/{invoiceId}/payments/bankslip",
                PaymentMethodTypes.Pix => $"/api/invoices/{invoiceId}/payments/pix/qr-code",
                _ => throw exception.Api(ErrorCodes.PaymentMethoNotEnabled, new { paymentMethod }),
            };
            // The provider turns the API path into a ticketed download link, so the path must
            // match the endpoints served for these files.
            return accessTicketProvider.GetDownloadLink(path);
        }

        /// <summary>
        /// Gets the payment method file (bank slip PDF or PIX QR code) of the invoice
        /// </summary>
        public async Task<(Stream, string, string)> GetPaymentMethodFileAsync(int invoiceId, PaymentMethodTypes type)
        {
            var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
            // Only a pending gateway invoice has a file to serve; without one the API error is
            // raised instead of returning an empty result.
            var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice)
                                 ?? throw exception.Api(ErrorCodes.GatewaySelectedPaymentMethodNullForClosedInvoice);

            return await GetPaymentMethodFileAsync(gatewayInvoice, type);
        }

        public async Task<(Stream, string, string)> GetPaymentMethodFileAsync(GatewayInvoice gatewayInvoice, PaymentMethodTypes type)
        {
            string fileId;
            string fileName;
            BlobStorageFolders bucket;
            string mimeType;

            // Returns the stream, a fixed download file name and the MIME type; the caller owns
            // and must dispose the stream.
            if (type == PaymentMethodTypes.Pix)
            {
                fileId = gatewayInvoice.PixQrStorageId;
                fileName = "pixQrCode.png";
                bucket = BlobStorageFolders.PixQr;
                // Falls back to PNG when no MIME type was stored for the QR code.
                mimeType = gatewayInvoice.PixQrMimeType ?? "image/png";
            }
            else if (type == PaymentMethodTypes.BankSlip)
            {
                fileId = gatewayInvoice.BankSlipStorageId;
                fileName = "invoice.pdf";
                bucket = BlobStorageFolders.BankSlip;
                // Falls back to PDF when no MIME type was stored for the bank slip.
                mimeType = gatewayInvoice.BankSlipMimeType ?? "application/pdf";
            }
            else
            {
                // Other payment methods have no stored file, so they are rejected before any blob
                // read.
                throw exception.Api(ErrorCodes.PaymentMethoNotEnabled, new { type });
            }

            // Reads from the blob folder that matches the payment method, using the storage id
            // kept on the gateway invoice.
            Stream output = await blobStorage.OpenReadAsync(bucket, fileId);
            return (output, fileName, mimeType);
        }

        /// <summary>
        /// Increment invoices transactions
        /// </summary>
        /// <param name="invoice">The current invoice</param>
        /// <param name="transactionType">The transaction type to add</param>
        /// <param name="transactions">The transactions</param>
        public async Task IncrementTransactionsAsync(Invoice invoice, TransactionTypes transactionType, List<Transaction> transactions)
        {
            SubscriptionBillingSettingsDto? billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription);
            TransactionPriceModel? transactionPrice = billingSettings.PriceTable.Find(pt => pt.TransactionType == transactionType);
            // When enabled by configuration, envelopes without a price entry are billed as
            // documents: the type, its price and each passed transaction are switched to Document
            // before counting.
            if (billingConfig.Value.ConsiderEnvelopeAsDocumentInTransactionIfPriceNotDefined && transactionType == TransactionTypes.Envelope && transactionPrice == null)
            {
                transactionType = TransactionTypes.Document;
                transactionPrice = billingSettings.PriceTable.Find(pt => pt.TransactionType == transactionType);
                transactions.ForEach(t => t.Type = transactionType);
            }

            //Check if exists othe invoice total for this transaction
            var transactionTypeTotal = invoice.InvoiceTotals.FirstOrDefault(it => it.TransactionType == transactionType);
            // The first transaction of a type in this invoice creates its total entry on the
            // tracked invoice.
            if (transactionTypeTotal == null)
            {
                transactionTypeTotal = new InvoiceTotal()
                {
                    TransactionType = transactionType
                };
                invoice.InvoiceTotals.Add(transactionTypeTotal);
            }

            // The trial check uses the current time, unlike the close, which splits by each
            // transaction's own date.
            if (invoice.Subscription.TrialUntilDate.HasValue && timeService.GetDateNow() < invoice.Subscription.TrialUntilDate.Value)
            {
                // Trial transactions are only counted; the invoice value is left unchanged, so the
                // limit checks below use the previous value.
                transactionTypeTotal.TotalInTrialPeriod += transactions.Count;
            }
            else
            {
                // The running count is raised before pricing so the new transactions are included
                // in the value below.
                transactionTypeTotal.Total += transactions.Count;

                //Calculate transaction value and set invoice transaction value (add or add to existing)
                List<InvoiceTotalModel> invoiceTotalsValue = calculateTransactionsValue(invoice, billingSettings.PriceTable);

                //Update invoice value
                var plan = await billingService.GetSubscriptionActiveBillingPlanAsync(invoice.Subscription);

                // Postpaid value is the priced usage sum; prepaid value comes from the stored
                // charges, so usage changes it only through charges.
                if (!plan.IsPrepaid)
                {
                    invoice.Value = invoiceTotalsValue.Sum(t => t.Value);
                }
                else
                {
                    invoice.Value = await chargeRepository.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id);
                }
            }

            // The billing limit is checked after the value is updated, so a call that would push
            // the value past the limit throws.
            if (billingSettings.BillingLimit != null && invoice.Value > billingSettings.BillingLimit)
            {
                throw exception.Api(ErrorCodes.InvoiceLimitReached);
            }

            // The per-type limit looks at the billable Total only; e.g. with Limit 100 and Total
            // 100 before a call adding one, Total becomes 101 and the call throws.
            if (transactionPrice?.Limit != null && transactionTypeTotal.Total > transactionPrice.Limit)
            {
                throw exception.Api(ErrorCodes.InvoiceTransactionTypeLimitReached);
            }

            // Zero-value invoices skip the billing information check unless configuration asks for
            // it.
            bool mustChekInformation = invoice.Value > 0 || billingConfig.Value.EnableInformationCheckForZeroValueInvoices;

            // Runs last, so a subscription without billing information fails only after both limit
            // checks pass.
            if (billingConfig.Value.EnableInformationCheck && invoice.Subscription.BillingInformationJsonStorageId == null && mustChekInformation)
            {
                throw exception.Api(ErrorCodes.BillingInformationNotDefinedInSubscription);
            }
        }

        private List<InvoiceTotalModel> calculateTransactionsValue(Invoice invoice, List<TransactionPriceModel> priceTable)
        {
            // Left join of totals with the price table; a type missing from the table is priced as
            // Free, so it adds nothing to the value.
            var transactionTotalValues = invoice.InvoiceTotals
                    .GroupJoin(priceTable, total => total.TransactionType, price => price.TransactionType, (total, priceGroup) => new { total, priceGroup })
                    .SelectMany(a => a.priceGroup.DefaultIfEmpty(), (a, priceOrDefault) => new InvoiceTotalModel
                    {
                        TransactionType = a.total.TransactionType,
                        Price = priceOrDefault ?? new TransactionPriceModel
                        {
                            TransactionType = a.total.TransactionType,
                            PricingType = TransactionPricingTypes.Free
                        },
                        Total = a.total.Total,
                        TotalInTrialPeriod = a.total.TotalInTrialPeriod,
                    }).ToList();

            // Only Total is priced; TotalInTrialPeriod is carried along for display.
            foreach (var transaction in transactionTotalValues)
            {
                switch (transaction.Price.PricingType)
                {
                    case TransactionPricingTypes.Free:
                        transaction.Value = 0.00M;
                        break;
                    // Fixed pricing is count times unit price; e.g. 12 transactions at 0.5 give
                    // 6.0. The price must be set for this type.
                    case TransactionPricingTypes.Fixed:
                        transaction.Value = transaction.Total * transaction.Price.Price!.Value;
                        break;
                    // Tiered pricing: each range with a finite Limit at or below Total bills its
                    // whole band at its own price, and the rest is billed at the first range whose
                    // Limit is above Total, or at the range with no Limit.
                    case TransactionPricingTypes.Variable:
                        decimal value = 0.00M;
                        var variablePriceQuery = transaction.Price.PriceRanges.OrderBy(r => r.Limit);
                        // Ordering by Limit puts ranges with no Limit first, but this filter keeps
                        // only finite limits reached by Total.
                        var priceRanges = variablePriceQuery.Where(pr => pr.Limit != null && pr.Limit <= transaction.Total).ToList();

                        for (int i = 0; i < priceRanges.Count(); i++)
                        {
                            // Each band starts where the previous one ended; e.g. limits 10 and 50
                            // give bands of 10 and 40.
                            int quantity = i == 0 ? 0 : priceRanges[i - 1].Limit!.Value;
                            int qtdInRange = priceRanges[i].Limit!.Value - quantity;
                            value += qtdInRange * priceRanges[i].Price;
                        }

                        // Example: ranges 10 at 1.0, 50 at 0.8 and none at 0.5. Total 30: 10×1.0
                        // plus 20 above at the 50-range's 0.8 gives 26. Total 60: 10×1.0 + 40×0.8
                        // + 10×0.5 = 47.
                        int qtdAbove = priceRanges.Any() ? transaction.Total - priceRanges.Last().Limit!.Value : transaction.Total;

                        // When Total exceeds every finite limit, a range with no Limit must exist,
                        // otherwise First throws InvalidOperationException.
                        var aboveRange = variablePriceQuery.Where(pr => pr.Limit != null && pr.Limit > transaction.Total).FirstOrDefault() ?? variablePriceQuery.First(pr => pr.Limit == null);
                        value += qtdAbove * aboveRange.Price;
                        transaction.Value += value;
                        break;
                    default:
                        // Any pricing type outside the three handled ones stops the calculation
                        // instead of pricing it as zero.
                        throw new NotSupportedException($"Unsupported type: {transaction.Price.PricingType.GetType()}");
                }
            }
            return transactionTotalValues;
        }

        /// <summary>
        /// Gets the invoice details
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>The invoice details dto</returns>
        public async Task<InvoiceDetailsDto> GetInvoiceDetailsDtoAsync(Invoice invoice)
        {
            // Reads the snapshot written by generateInvoiceDetailsAsync when the invoice was
            // closed.
            byte[] detailsContent = await blobStorage.GetAsync(BlobStorageFolders.InvoiceDetailsJson, invoice.DetailsJsonStorageId);

            return InvoiceDetailsDto.Deserialize(detailsContent);
        }

        /// <summary>
        /// Gets the invoice total
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>List of totals</returns>
        public async Task<List<InvoiceTotalModel>> GetInvoiceTotalsAsync(Invoice invoice)
        {
            // An invoice without a stored snapshot has not been closed, so its totals are priced
            // live with the current price table.
            if (invoice.DetailsJsonStorageId == null)
            {
                var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription);
                return calculateTransactionsValue(invoice, billingSettings.PriceTable);
            }
            else
            {
                // After closing, totals come from the snapshot, since InvoiceTotals was cleared at
                // close.
                var details = await GetInvoiceDetailsDtoAsync(invoice);

                return details.Totals;
            }
        }

        /// <summary>
        /// Calculates the Invoice Totals Sum
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>Sum of totals</returns>
        public async Task<decimal> CalculateInvoiceTotalsSumAsync(Invoice invoice, BillingPlan plan)
        {
            // Takes the plan explicitly, so totals can be priced against a plan other than the
            // active one.
            var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription, plan);
            return CalculateInvoiceTotalsSum(invoice, billingSettings.PriceTable);
        }

        /// <summary>
        /// Calculates the Invoice Totals Sum
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>Sum of totals</returns>
        public decimal CalculateInvoiceTotalsSum(Invoice invoice, List<TransactionPriceModel> priceTable)
        {
            // Prices the invoice's current in-memory totals with the given table and adds up the
            // per-type values.
            var invoiceTotals = calculateTransactionsValue(invoice, priceTable);
            return invoiceTotals.Sum(t => t.Value);
        }

        /// <summary>
        /// Updates the Invoice Status
        /// </summary>
        /// <param name="invoiceId">Invoice ID</param>
        /// <param name="request">Invoice Status Request</param>
        /// <exception cref="MelsanoApiException"></exception>
        public async Task UpdateInvoiceStatusAsync(int invoiceId, UpdateInvoicePaymentStatusRequest request)
        {
            // Manual status change allowed only between Paid and Pending, for invoices that are no
            // longer Open.
            var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);

            //Open invoices cannot be changed manually
            if (invoice.Status == InvoiceStatus.Open)
            {
                throw exception.Api(ErrorCodes.OpenInvoiceStatusCannotBeChanged);
            }

            // Asking for the status the invoice already has raises an API error rather than being
            // ignored, so no duplicate event is recorded.
            if (request.IsPaid)
            {
                if (invoice.Status == InvoiceStatus.Paid)
                {
                    throw exception.Api(ErrorCodes.CannotUpdateInvoiceStatusToPaidInvoiceAlreayPaid);
                }
                else
                {
                    invoice.Status = InvoiceStatus.Paid;
                    business.AddEntityEvent(EventTypes.InvoicePaid, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier);
                }
            }
            else
            {
                // Any non-Open status other than Pending can be set back to Pending, including
                // Paid.
                if (invoice.Status == InvoiceStatus.Pending)
                {
                    throw exception.Api(ErrorCodes.CannotUpdateInvoiceStatusToPendingInvoiceAlreayPending);
                }
                else
                {
                    invoice.Status = InvoiceStatus.Pending;
                    business.AddEntityEvent(EventTypes.InvoicePendingPayment, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier);
                }
            }

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Updates the invoice selected payment method. Use InvoicePaymentMethodSelector to define or update this field
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <param name="paymentMethod">Payment method</param>
        public async Task ChangeInvoiceSelectedPaymentMethodAsync(Invoice invoice, PaymentMethodTypes paymentMethod, bool saveChanges = true)
        {
            // Nothing is written when the method is unchanged.
            if (invoice.SelectedPaymentMethod != paymentMethod)
            {
                invoice.SelectedPaymentMethod = paymentMethod;
                // Passing false leaves the change tracked so the caller can save it together with
                // other changes.
                if (saveChanges)
                {
                    await dbContext.SaveChangesAsync();
                }
            }
        }

        private async Task<Invoice?> createNextInvoiceAsync(Invoice oldInvoice, BillingPlan plan)
        {
            Subscription subscription = oldInvoice.Subscription;

            // A blocked or billing-disabled subscription gets no next invoice: its plan is cleared
            // and a plan-change event naming the default plan is recorded, and CloseInvoiceAsync
            // then skips the gateway step for a prepaid close.
            if (subscription.IsBillingDisabled || subscription.IsBlocked)
            {
                subscription.BillingPlanId = null;
                var defaultPlan = await billingPlanRepository.GetDefaultPlanAsync();
                var message = $"Switched to default plan (IsBlocked: {subscription.IsBlocked} - IsBillingDisabled: {subscription.IsBillingDisabled})";
                business.AddEvent(EventTypes.ScheduledPlanChanged, defaultPlan, subscription, message);
                return null;
            }

            // Next month comes from AddMonths, so an invoice for month 12 rolls over to month 1 of
            // the following year.
            var oldDate = new DateTime(oldInvoice.Year, oldInvoice.Month, 1);
            var date = oldDate.AddMonths(1);
            var invoice = await GetOrCreateAsync(date.Year, date.Month, subscription);
            // The overuse deferred by CloseInvoiceAsync becomes an additional charge linked to the
            // old invoice's id.
            if (oldInvoice.NextInvoiceAdditionalCharges > 0)
            {
                await chargeRepository.CreateInvoiceAdditionalAsync(invoice, business.IntToGuid(oldInvoice.Id), oldInvoice.NextInvoiceAdditionalCharges);
            }

            // Use subscription credits
            decimal planPrice = plan.Price.GetValueOrDefault();
            // Credits cover at most the plan price; e.g. price 50 with credits 80 leaves a plan
            // charge of 0 and credits 30.
            var deductValue = (subscription.BillingCredits > 0 && planPrice > 0) ? Math.Min(subscription.BillingCredits, planPrice) : 0;
            if (deductValue > 0)
            {
                invoice.UsedBillingCredits = deductValue;
                planPrice -= deductValue;
                subscription.BillingCredits -= deductValue;
            }

            // The plan charge is stored net of credits, so the stored charges add up to the
            // invoice value.
            await chargeRepository.CreatePlanAsync(invoice, plan.Id, planPrice);

            // Value is carried overuse plus the net plan price; e.g. overuse 12, price 50 and
            // credits 20 give a plan charge of 30 and a value of 42.
            decimal nextInvoiceAdditionalCharges = oldInvoice.NextInvoiceAdditionalCharges + planPrice;

            //Value
            invoice.Value = nextInvoiceAdditionalCharges;

            return invoice;
        }

        #region NEW INVOICE DETAILS
        private async Task<List<ChargeModel>> getChargesAsync(Invoice invoice)
        {
            // Charges come back ordered by date, and the result keeps that order.
            var charges = await chargeRepository.SelectByInvoiceOrderByDateAsync(invoice.Id);

            // Plan ids are collected first so every plan name is fetched in one query.
            var billingPlanIds = charges.FindAll(c => c.Type == ChargeTypes.BillingPlan && c.EntityId != null).Select(c => c.EntityId!.Value);

            // Deleted plans are included so charges for plans that were later removed still show
            // their names.
            var billingPlan = await billingPlanRepository.SelectByIdsAsync(billingPlanIds, includeDeleted: true);

            var result = new List<ChargeModel>();
            foreach (var charge in charges)
            {
                var chargeReturn = new ChargeModel()
                {
                    Id = charge.Id,
                    Type = charge.Type,
                    Value = charge.Value,
                    Description = charge.Description,
                    Date = charge.Date,
                    EntityId = charge.EntityId
                };
                // Only plan charges get an EntityName; it stays null when the plan cannot be
                // found.
                if (chargeReturn.Type == ChargeTypes.BillingPlan)
                {
                    if (charge.EntityId != null)
                    {
                        chargeReturn.EntityName = billingPlan.Find(bp => bp.Id == charge.EntityId)?.Name;
                    }
                }

                result.Add(chargeReturn);
            }

            return result;
        }

        /// <summary>
        /// Gets the invoice complete summary model
        /// </summary>
        /// <param name="invoice">Invoice</param>
        /// <returns>Model with totals, charges and prepaid plan indication</returns>
        public async Task<InvoiceCompleteSummaryModel> GetCompleteSummaryAsync(Invoice invoice)
        {
            // The active plan is loaded even when the snapshot is used, although then only the
            // snapshot's prepaid flag is reported.
            var plan = await billingService.GetSubscriptionActiveBillingPlanAsync(invoice.Subscription);

            InvoiceCompleteSummaryModel model = new()
            {
                Id = invoice.Id,
                Status = invoice.Status,
                Value = invoice.Value,
                LastAmountPaidForPlan = invoice.LastAmountPaidForPlan,
                NextInvoiceAdditionalCharges = invoice.NextInvoiceAdditionalCharges,
                Charges = await getChargesAsync(invoice),
                Discount = invoice.UsedBillingCredits
            };

            // Same split as GetInvoiceTotalsAsync: live pricing until the invoice is closed, the
            // stored snapshot afterwards.
            if (invoice.DetailsJsonStorageId == null)
            {
                var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription, plan);
                model.Totals = calculateTransactionsValue(invoice, billingSettings.PriceTable);
                model.HasPrepaidPlan = plan.IsPrepaid;
            }
            else
            {
                var details = await GetInvoiceDetailsDtoAsync(invoice);
                model.Totals = details.Totals;
                model.HasPrepaidPlan = details.HasPrepaidPlan;
            }

            return model;
        }

        #endregion

        public async Task<GatewayInvoice?> GetPendingBillingPlanGatewayInvoiceAsync(Subscription subscription)
        {
            // Looks only at the invoice for the current month.
            var date = timeService.GetDateNow();
            var invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(date.Year, date.Month, subscription.Id, includeGatewayInvoices: true);

            if (invoice == null)
            {
                return null;
            }

            // Only a Pending gateway invoice that is not yet overdue counts. It is returned only
            // when it was issued for the subscription's pending plan.
            var gatewayInvoice = invoice.GatewayInvoices?.FirstOrDefault(i => i.DueDate.Date >= date.Date && i.Status == GatewayInvoiceStatus.Pending);

            // When both ids are null the comparison is true, but the value returned is still null.
            if (gatewayInvoice?.BillingPlanId == subscription.PendingBillingPlanId)
            {
                return gatewayInvoice;
            }

            return null;
        }

        public async Task RetryGenerateGatewayInvoicesAsync(List<int> ids)
        {
            // Each invoice is handled in its own try, so a failure or a skipped check for one does
            // not stop the rest of the list.
            var invoices = await invoiceRepository.SelectByIdsWithGatewayInvoicesAsync(ids);
            foreach (var invoice in invoices)
            {
                try
                {
                    // Only Open invoices without any gateway invoice qualify; anything else is
                    // logged and skipped.
                    if (invoice.Status != InvoiceStatus.Open)
                    {
                        logger.LogError("Issue invoice {InvoiceId} is not open", invoice.Id);
                        continue;
                    }

                    if (invoice.GatewayInvoices.Any())
                    {
                        logger.LogError("Issue invoice {InvoiceId} already has gateway invoices", invoice.Id);
                        continue;
                    }

                    var charges = await dbContext.Charges
                        .Where(c => c.InvoiceId == invoice.Id)
                        .ToListAsync();

                    // The invoice value must equal the sum of its charges, so the amount sent to
                    // the gateway matches what the charges show.
                    var chargesSum = charges.Sum(c => c.Value);
                    if (chargesSum != invoice.Value)
                    {
                        logger.LogError("Issue invoice {InvoiceId} fail because value {InvoiceValue} not match the sum of all charges {ChargesSum}", invoice.Id, invoice.Value, chargesSum);
                        continue;
                    }

                    // A plan charge is required because the gateway invoice is built with plan
                    // details.
                    var billingPlanCharge = charges.FirstOrDefault(c => c.Type == ChargeTypes.BillingPlan);

                    if (billingPlanCharge == null)
                    {
                        logger.LogError("Issue invoice {InvoiceId} could not find billing plan", invoice.Id);
                        continue;
                    }

                    var additionalCharges = charges.FirstOrDefault(c => c.Type == ChargeTypes.AdditionalCharges)?.Value ?? 0m;

                    // FirstAsync throws when the plan is missing; the catch below logs it and
                    // moves on to the next invoice.
                    var billingPlan = await dbContext.BillingPlans.FirstAsync(b => b.Id == billingPlanCharge.EntityId);
                    // As in buildBillingPlanPriceFromChargesAsync, the invoice value is used as
                    // both price and total.
                    var price = invoice.Value;

                    var billingPlanPrice = new BillingPlanPriceModel
                    {
                        Id = billingPlan.Id,
                        Name = billingPlan.Name,
                        Price = price,
                        AdditionalCharges = additionalCharges,
                        Total = price
                    };

                    await generateGatewayInvoiceAsync(invoice, billingPlanPrice);

                    // Saved per invoice, so invoices already processed stay saved even if a later
                    // one fails.
                    await dbContext.SaveChangesAsync();

                    // The configured delay runs only after an invoice was processed successfully;
                    // skipped or failed invoices go on without waiting.
                    await Task.Delay(TimeSpan.FromSeconds(iuguConfig.Value.CloseInvoiceJobDelayInSeconds));
                }
                catch (Exception ex)
                {
                    // Errors from the gateway or the save are logged with the invoice id and are
                    // not rethrown.
                    logger.LogError(ex, "Issue invoice {InvoiceId} error", invoice.Id);
                }
            }
        }
    }
}
