/*
 * Links internal invoices to invoices on an external payment gateway: it creates gateway invoices,
 * pulls payment state back from the gateway, and records a confirmed payment against the invoice,
 * its subscription and any billing plan it pays for. Creation goes from GetOrCreateAsync to
 * createAsync, which validates through ValidateInvoiceForPayments and dates the invoice with
 * GetDueDate. Confirmation goes from the key-based FetchInvoiceAndConfirmPaymentAsync into the
 * entity overload, which creates the Payment and calls ConfirmPaymentForInvoiceAsync and, when a
 * plan is attached, ConfirmBillingPlanPaymentAsync. The confirmation methods only change tracked
 * entities; the fetch overload saves them through the shared AppDbContext before the key-based
 * caller enqueues notification and receipt jobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Business
{
    public partial class GatewayInvoiceService
    {
        readonly AppDbContext dbContext;
        readonly PaymentGatewayService paymentGatewayService;
        readonly PaymentGatewayConfig paymentGatewayConfig;
        readonly ILogger<GatewayInvoiceService> logger;
        readonly SubscriptionService subscriptionService;
        readonly ExceptionBuilder exception;
        readonly BusinessService business;
        readonly GatewayInvoiceRepository gatewayInvoiceRepository;
        readonly GatewayCustomerRepository gatewayCustomerRepository;
        readonly NotificationService notificationService;
        readonly PaymentRepository paymentRepository;
        readonly BillingService billingService;
        readonly IOptions<InvoiceReceiptConfig> receiptConfig;
        readonly ChargeRepository chargeRepository;
        readonly ITimeService timeService;
        readonly InvoiceRepository invoiceRepository;
        readonly IOptions<GeneralConfig> generalConfig;
        readonly BillingPlanRepository billingPlanRepository;
        readonly IJobScheduler jobScheduler;

        public GatewayInvoiceService(AppDbContext dbContext,
            PaymentGatewayService paymentGatewayService, IOptions<PaymentGatewayConfig> paymentGatewayConfig,
            ILogger<GatewayInvoiceService> logger, SubscriptionService subscriptionService,
            ExceptionBuilder exception, BusinessService business,
            GatewayInvoiceRepository gatewayInvoiceRepository, GatewayCustomerRepository gatewayCustomerRepository,
            NotificationService notificationService, PaymentRepository paymentRepository, BillingService billingService,
            IOptions<InvoiceReceiptConfig> receiptConfig, ChargeRepository chargeRepository, ITimeService timeService,
            InvoiceRepository invoiceRepository, IOptions<GeneralConfig> generalConfig,
            BillingPlanRepository billingPlanRepository, IJobScheduler jobScheduler)
        {
            this.dbContext = dbContext;
            this.paymentGatewayService = paymentGatewayService;
            // The gateway config value is read once here, while receiptConfig and generalConfig
            // keep the IOptions wrapper and are read when used.
            this.paymentGatewayConfig = paymentGatewayConfig.Value;
            this.logger = logger;
            this.subscriptionService = subscriptionService;
            this.exception = exception;
            this.business = business;
            this.gatewayInvoiceRepository = gatewayInvoiceRepository;
            this.gatewayCustomerRepository = gatewayCustomerRepository;
            this.notificationService = notificationService;
            this.paymentRepository = paymentRepository;
            this.billingService = billingService;
            this.receiptConfig = receiptConfig;
            this.chargeRepository = chargeRepository;
            this.timeService = timeService;
            this.invoiceRepository = invoiceRepository;
            this.generalConfig = generalConfig;
            this.billingPlanRepository = billingPlanRepository;
            this.jobScheduler = jobScheduler;
        }

        /// <summary>
        /// Returns the invoice's pending gateway invoice if one exists, so repeated calls reuse it;
        /// only when none is pending is a new one created. When gatewayCustomer is not passed, it
        /// is looked up from the invoice's subscription.
        /// </summary>
        public async Task<GatewayInvoice> GetOrCreateAsync(Invoice invoice, GatewayCustomer gatewayCustomer = null, bool saveChanges = true, Api.Billing.BillingPlanPriceModel billingPlanPrice = null, DateTime? dueDate = null)
        {
            var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);
            if (gatewayInvoice != null)
            {
                return gatewayInvoice;
            }

            // A pending invoice fails ValidateInvoiceForPayments unless a plan Id is given, so the
            // plan, total, additional charges and discount are copied from its newest gateway
            // invoice; if that one has no plan, billingPlanPrice stays null and creation is
            // refused with GatewayPendingInvoiceCreation.
            if (invoice.Status == InvoiceStatus.Pending && billingPlanPrice == null)
            {
                var lastGatewayInvoice = invoice.GatewayInvoices.OrderByDescending(gi => gi.CreationDate).FirstOrDefault();
                if (lastGatewayInvoice.BillingPlanId != null)
                {
                    billingPlanPrice = new Api.Billing.BillingPlanPriceModel
                    {
                        Id = lastGatewayInvoice.BillingPlanId.Value,
                        Total = lastGatewayInvoice.Value,
                        AdditionalCharges = lastGatewayInvoice.AdditionalCharges,
                        Discount = lastGatewayInvoice.Discount,
                    };
                }
            }
            gatewayCustomer ??= await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(invoice.SubscriptionId);

            gatewayInvoice = await createAsync(invoice, gatewayCustomer, saveChanges, billingPlanPrice, dueDate);

            return gatewayInvoice;
        }

        /// <summary>
        /// Validation runs before any gateway call, so an invoice that fails it never reaches the
        /// gateway. Only PaymentGatewayException is logged and turned into the
        /// GatewayInvoiceCreationFailed API error; other exceptions propagate unchanged.
        /// </summary>
        async Task<GatewayInvoice> createAsync(Invoice invoice, GatewayCustomer gatewayCustomer, bool saveChanges, Api.Billing.BillingPlanPriceModel billingPlanPrice = null, DateTime? gatewayInvoiceDueDate = null)
        {
            ValidateInvoiceForPayments(invoice, billingPlanPrice?.Id);

            var dueDate = gatewayInvoiceDueDate ?? GetDueDate();

            var billingInformation = await subscriptionService.GetBillingInformationAsync(invoice.Subscription);

            try
            {
                var gatewayInvoice = await paymentGatewayService
                    .CreateInvoiceAsync(invoice, dueDate, gatewayCustomer.GatewayCustomerKey, billingInformation, saveChanges, billingPlanPrice);

                return gatewayInvoice;
            }
            catch (PaymentGatewayException ex)
            {
                logger.LogError(ex, $"Error creating invoice {invoice.Id} on gateway for customer {gatewayCustomer.Id}");

                throw exception.Api(ErrorCodes.GatewayInvoiceCreationFailed);
            }
        }

        /// <summary>
        /// Counts from the current date after ToDefaultTimeZone, cut to midnight: with DueDays of 3
        /// and a local time of 22:00 on the 10th, the result is the start of the 13th.
        /// </summary>
        public DateTime GetDueDate()
        {
            var days = paymentGatewayConfig.DueDays;

            return timeService.GetDateNow().ToDefaultTimeZone(generalConfig).Date.AddDays(days);
        }

        /// <summary>
        /// A billing plan Id skips every check, which lets plan purchases go through on pending
        /// invoices. Without one, pending and paid invoices are refused, as is a value below
        /// MinInvoiceValue; a value equal to the minimum passes.
        /// </summary>
        public void ValidateInvoiceForPayments(Invoice invoice, Guid? billingPlanId = null)
        {
            if (billingPlanId != null)
            {
                return;
            }
            if (invoice.Status == InvoiceStatus.Pending)
            {
                throw exception.Api(ErrorCodes.GatewayPendingInvoiceCreation);
            }
            if (invoice.Status == InvoiceStatus.Paid)
            {
                throw exception.Api(ErrorCodes.InvoiceAlreadyPaid);
            }

            if (invoice.Value < paymentGatewayConfig.MinInvoiceValue)
            {
                throw exception.Api(ErrorCodes.GatewayInvoiceBelowMinValue);
            }
        }

        /// <summary>
        /// An invoice already paid returns here with nothing enqueued, so a repeated call does not
        /// reach the InvoiceAlreadyPaid error thrown in ConfirmPaymentForInvoiceAsync.
        /// </summary>
        public async Task FetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes paymentGateway, string gatewayInvoiceKey)
        {
            var gatewayInvoice = await gatewayInvoiceRepository.SelectByGatewayKeyAsync(paymentGateway, gatewayInvoiceKey);

            if (gatewayInvoice.Invoice.Status == InvoiceStatus.Paid) return;

            var (notifications, issueReceipt) = await FetchInvoiceAndConfirmPaymentAsync(gatewayInvoice);
            // Jobs are enqueued only after the overload below has saved the payment and the
            // notifications.
            notifications.ForEach(n => jobScheduler.Enqueue(n));

            if (issueReceipt)
            {
                // The receipt job gets only the invoice Id and is enqueued only when receipts are
                // enabled in config.
                jobScheduler.Enqueue<IReceiptGatewayJob>(j => j.RunIssueReceipt(gatewayInvoice.InvoiceId, JobCancellationToken.Null));
            }
        }

        /// <summary>
        /// Returns the notifications to enqueue and whether to issue a receipt; they stay empty and
        /// false when the gateway reports no payment date or method, or fails.
        /// </summary>
        public async Task<(List<Notification>, bool)> FetchInvoiceAndConfirmPaymentAsync(GatewayInvoice gatewayInvoice)
        {
            var invoice = gatewayInvoice.Invoice;

            List<Notification> notifications = new();
            bool issueReceipt = false;

            try
            {
                var (date, paymentMethod, value) = await paymentGatewayService.FetchInvoiceAndPaymentAsync(gatewayInvoice);

                if (date != null && paymentMethod != null)
                {
                    // The amount is the value reported by the gateway, not the invoice's own
                    // value.
                    var payment = await paymentRepository.CreateAsync(invoice.Id, value: value, date: date.Value, paymentMethod: paymentMethod.Value);

                    (notifications, issueReceipt) = await ConfirmPaymentForInvoiceAsync(gatewayInvoice, payment);
                }
            }
            catch (PaymentGatewayException)
            {
                // A gateway failure is swallowed; only FetchDate is set to today's date, and the
                // save below still runs so that it is stored.
                var now = timeService.GetDateNow();
                gatewayInvoice.FetchDate = now.Date;
            }

            // One save covers the payment, the confirmation changes and the added notifications.
            await dbContext.SaveChangesAsync();

            return (notifications, issueReceipt);
        }

        /// <summary>
        /// Returns the card to charge automatically, or null unless all hold: gateway enabled,
        /// invoice Active or Pending with no pending billing plan, credit card selected, a due date
        /// set, a pending gateway invoice, and a customer on that gateway whose default method is
        /// credit card.
        /// </summary>
        public async Task<Creditcard> GetCreditcardIfExistsAutochargePaymentForInvoiceAsync(Invoice invoice)
        {
            if (!paymentGatewayConfig.Enabled)
            {
                return null;
            }

            var isInvoiceActiveOrBillingBlocked = invoice.Status == InvoiceStatus.Active;
            var isInvoicePendingButBillingPlanSelected = invoice.Status == InvoiceStatus.Pending && invoice.Subscription.PendingBillingPlanId == null;
            if (isInvoiceActiveOrBillingBlocked || isInvoicePendingButBillingPlanSelected)
            {
                if (invoice.SelectedPaymentMethod.GetValueOrDefault() == PaymentMethodTypes.Creditcard &&
                    invoice.DueDate != null)
                {
                    var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);

                    if (gatewayInvoice != null)
                    {
                        var gateway = gatewayInvoice.PaymentGateway;
                        var gatewayCustomerData = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithSelectedCreditcardAsync(invoice.SubscriptionId, gateway);

                        if (gatewayCustomerData.DefaultPaymentMethodType == PaymentMethodTypes.Creditcard)
                        {
                            return gatewayCustomerData.SelectedCreditcard;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Changes tracked entities and adds notifications to the context without saving, so the
        /// caller must save. Throws InvoiceAlreadyPaid for a paid invoice.
        /// </summary>
        public async Task<(List<Notification>, bool)> ConfirmPaymentForInvoiceAsync(GatewayInvoice gatewayInvoice, Payment payment)
        {
            var invoice = gatewayInvoice.Invoice;
            if (invoice.Status == InvoiceStatus.Paid)
            {
                throw exception.Api(ErrorCodes.InvoiceAlreadyPaid);
            }

            // Both dates take the payment date, not the current time.
            gatewayInvoice.UpdateDate = payment.Date;
            gatewayInvoice.ConclusionDate = payment.Date;

            if (gatewayInvoice.Status != GatewayInvoiceStatus.Paid)
            {
                gatewayInvoice.Status = GatewayInvoiceStatus.Paid;
            }

            // Only an Active invoice becomes Paid and raises InvoicePaid; a Pending invoice keeps
            // its status and only gets the plan confirmation below.
            if (invoice.Status == InvoiceStatus.Active)
            {
                invoice.Status = InvoiceStatus.Paid;
                business.AddEntityEvent(EventTypes.InvoicePaid, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier, null);
            }

            if (gatewayInvoice.BillingPlanId != null)
            {
                var billingPlan = await billingPlanRepository.SelectByIdAsync(gatewayInvoice.BillingPlanId.Value, true);

                await ConfirmBillingPlanPaymentAsync(invoice, invoice.Subscription, billingPlan, payment.Value, gatewayInvoice.Discount, gatewayInvoice.AdditionalCharges);
            }

            var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription);

            await UpdateSubscriptionBlockStatusAsync(billingSettings, invoice);

            var notifications = await notificationService.NotifyInvoiceChargeSuccessAsync(invoice);

            dbContext.Notifications.AddRange(notifications);

            return (notifications, receiptConfig.Value.Enabled);
        }

        /// <summary>
        /// Has effect only when the plan is the subscription's current or pending plan. planTotal
        /// rebuilds the plan price from the amount paid: paid 90, discount 20 and additional
        /// charges 10 give 100.
        /// </summary>
        public async Task ConfirmBillingPlanPaymentAsync(Invoice invoice, Subscription subscription, BillingPlan billingPlan, decimal paidValue, decimal discount, decimal additionalCharges = 0)
        {
            if (subscription.PendingBillingPlanId == billingPlan.Id || subscription.BillingPlanId == billingPlan.Id)
            {
                decimal planTotal = paidValue + discount - additionalCharges;
                if (subscription.PendingBillingPlanId == billingPlan.Id)
                {
                    // The credit is the amount last paid for a plan minus the discount: with 50
                    // last paid and a discount of 20, 30 is added to BillingCredits. The pending
                    // plan becomes current only on this branch.
                    var newCredits = (discount - invoice.LastAmountPaidForPlan) * -1;
                    subscription.BillingCredits += newCredits;
                    subscription.BillingPlanId = billingPlan.Id;
                    subscription.PendingBillingPlanId = null;

                    business.AddEvent(EventTypes.BillingPlanSelected, billingPlan, $"credits added: {newCredits}");

                    if (billingPlan.IsPrepaid)
                    {
                        // Only prepaid plans get a plan charge for planTotal on the invoice.
                        await chargeRepository.CreatePlanAsync(invoice, billingPlan.Id, planTotal, null);
                    }
                }

                // For the current and the newly selected plan alike, the invoice value is
                // recomputed from its charges and planTotal, which is then kept as
                // LastAmountPaidForPlan for the next credit calculation.
                invoice.Value = await chargeRepository.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id, planTotal);
                invoice.LastAmountPaidForPlan = planTotal;
            }
        }

        /// <summary>
        /// The status changes only after the gateway call returns, so a gateway failure leaves it
        /// as it was; nothing is saved here.
        /// </summary>
        public async Task CancelAsync(GatewayInvoice gatewayInvoice)
        {
            await paymentGatewayService.CancelInvoiceAsync(gatewayInvoice);

            gatewayInvoice.Status = GatewayInvoiceStatus.Cancelled;
        }
    }
}
