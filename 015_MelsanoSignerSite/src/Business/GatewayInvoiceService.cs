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
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Creates, reuses and settles provider invoices for subscription invoices. Most methods change
/// tracked entities and leave saving to the caller, except the fetch methods, which save.
/// </summary>
public class GatewayInvoiceService
{
    private readonly AppDbContext dbContext;
    private readonly PaymentGatewayService paymentGatewayService;
    private readonly ILogger<GatewayInvoiceService> logger;
    private readonly SubscriptionService subscriptionService;
    private readonly ExceptionBuilder exception;
    private readonly BusinessService business;
    private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
    private readonly IPaymentGatewayOperationRecorder operationRecorder;
    private readonly GatewayInvoiceRepository gatewayInvoiceRepository;
    private readonly GatewayCustomerRepository gatewayCustomerRepository;
    private readonly NotificationService notificationService;
    private readonly PaymentRepository paymentRepository;
    private readonly BillingService billingService;
    private readonly IOptions<InvoiceReceiptConfig> receiptConfig;
    private readonly ChargeRepository chargeRepository;
    private readonly ITimeService timeService;
    private readonly InvoiceRepository invoiceRepository;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly BillingPlanRepository billingPlanRepository;
    private readonly IJobScheduler jobScheduler;

    public GatewayInvoiceService(
        AppDbContext dbContext,
        PaymentGatewayService paymentGatewayService,
        IPaymentGatewaySettingsProvider paymentGatewaySettings,
        IPaymentGatewayOperationRecorder operationRecorder,
        ILogger<GatewayInvoiceService> logger,
        SubscriptionService subscriptionService,
        ExceptionBuilder exception,
        BusinessService business,
        GatewayInvoiceRepository gatewayInvoiceRepository,
        GatewayCustomerRepository gatewayCustomerRepository,
        NotificationService notificationService,
        PaymentRepository paymentRepository,
        BillingService billingService,
        IOptions<InvoiceReceiptConfig> receiptConfig,
        ChargeRepository chargeRepository,
        ITimeService timeService,
        InvoiceRepository invoiceRepository,
        IOptions<GeneralConfig> generalConfig,
        BillingPlanRepository billingPlanRepository,
        IJobScheduler jobScheduler
    )
    {
        this.dbContext = dbContext;
        this.paymentGatewayService = paymentGatewayService;
        this.logger = logger;
        this.subscriptionService = subscriptionService;
        this.exception = exception;
        this.business = business;
        this.paymentGatewaySettings = paymentGatewaySettings;
        this.operationRecorder = operationRecorder;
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

    public async Task<GatewayInvoice> GetOrCreateAsync(
        Invoice invoice,
        GatewayCustomer? gatewayCustomer = null,
        bool saveChanges = true,
        BillingPlanPriceModel? billingPlanPrice = null,
        DateTime? dueDate = null
    )
    {
        // search for pending gateway invoice, if exists, return
        var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);

        // An existing pending provider invoice is returned as is, so the customer, plan price and
        // due date arguments are ignored in that case.
        if (gatewayInvoice != null)
        {
            return gatewayInvoice;
        }

        // A draft invoice without a plan price takes its plan, value, charges and discount from
        // its newest provider invoice. A non-null plan id also makes validation skip every check,
        // so a draft with no earlier plan-bearing provider invoice is rejected.
        if (invoice.Status == InvoiceStatus.Draft && billingPlanPrice == null)
        {
            var lastGatewayInvoice = invoice.GatewayInvoices
                .OrderByDescending(gi => gi.CreationDate).FirstOrDefault();

            if (lastGatewayInvoice?.BillingPlanId != null)
            {
                billingPlanPrice = new BillingPlanPriceModel
                { 
                    Id = lastGatewayInvoice.BillingPlanId.Value,
                    Total = lastGatewayInvoice.Value,
                    AdditionalCharges = lastGatewayInvoice.AdditionalCharges,
                    Discount = lastGatewayInvoice.Discount,
                };
            }
        }

        gatewayCustomer ??= await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(invoice.SubscriptionId);
        return await createAsync(invoice, gatewayCustomer, saveChanges, billingPlanPrice, dueDate);
    }

    private async Task<GatewayInvoice> createAsync(
        Invoice invoice,
        GatewayCustomer gatewayCustomer,
        bool saveChanges,
        BillingPlanPriceModel? billingPlanPrice = null,
        DateTime? gatewayInvoiceDueDate = null
    )
    {
        // A plan price with an id bypasses all validation, including the minimum value check.
        ValidateInvoiceForPayments(invoice, billingPlanPrice?.Id);
        var dueDate = gatewayInvoiceDueDate ?? GetDueDate();
        var billingInformation = await subscriptionService.GetBillingInformationAsync(invoice.Subscription);

        try
        {
            return await paymentGatewayService.CreateInvoiceAsync(
                invoice,
                dueDate,
                gatewayCustomer.GatewayCustomerKey,
                billingInformation,
                saveChanges,
                billingPlanPrice
            );
        }
        catch (PaymentGatewayException ex)
        {
            logger.LogError(ex, $"Error creating invoice {invoice.Id} on gateway for customer {gatewayCustomer.Id}");
            throw exception.Api(ErrorCodes.GATEWAY_INVOICE_CREATION_ERROR);
        }
    }

    public DateTime GetDueDate()
    {
        var dueDays = paymentGatewaySettings.Get().General.DueDays;
        // Midnight of today in the default time zone plus the due days. For example, 23:30 on the
        // 10th with 3 due days gives the 13th at 00:00. The date is kept as UTC, the kind
        // PostgreSQL's timestamp with time zone column takes.
        return DateTime.SpecifyKind(timeService.GetDateNow().ToDefaultTimeZone(generalConfig).Date.AddDays(dueDays), DateTimeKind.Utc);
    }

    /// <summary>
    /// Checks run in order and the first failure throws. A plan id skips everything; otherwise
    /// drafts, paid invoices and values below the configured minimum are rejected.
    /// </summary>
    public void ValidateInvoiceForPayments(Invoice invoice, Guid? billingPlanId = null)
    {
        if (billingPlanId != null)
        {
            return;
        }

        if (invoice.Status == InvoiceStatus.Draft)
        {
            throw exception.Api(ErrorCodes.INVOICE_NOT_AVAILABLE_FOR_CHARGE);
        }

        if (invoice.Status == InvoiceStatus.Paid)
        {
            throw exception.Api(ErrorCodes.INVOICE_PAID);
        }

        if (invoice.Value < paymentGatewaySettings.Get().General.MinInvoiceValue)
        {
            throw exception.Api(ErrorCodes.INVOICE_UNDER_MINIMUM_VALUE);
        }
    }

    public async Task FetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes paymentGateway, string gatewayInvoiceKey)
    {
        var gatewayInvoice = await gatewayInvoiceRepository.SelectByGatewayKeyAsync(paymentGateway, gatewayInvoiceKey);

        // An invoice that is already paid never gets a second payment; it is only checked for a
        // refund, and only when its provider invoice is marked paid.
        if (gatewayInvoice.Invoice.Status == InvoiceStatus.Paid)
        {
            if (gatewayInvoice.Status == GatewayInvoiceStatus.Paid)
            {
                await fetchRefundOfPaidGatewayInvoiceAsync(gatewayInvoice);
            }

            return;
        }

        var (notifications, issueReceipt) = await FetchInvoiceAndConfirmPaymentAsync(gatewayInvoice);
        // Jobs are enqueued only after the inner method has saved, so they refer to persisted
        // notifications and payment.
        notifications.ForEach(n =>jobScheduler.Enqueue(n));

        // Issue receipt in background
        if (issueReceipt)
        {
            jobScheduler.Enqueue<IReceiptGatewayJob>(j => j.RunIssueReceipt(gatewayInvoice.InvoiceId, JobCancellationToken.Null));
        }
    }

    public async Task<(List<Notification> notifications, bool issueReceipt)> FetchInvoiceAndConfirmPaymentAsync(
        GatewayInvoice gatewayInvoice
    )
    {
        var invoice = gatewayInvoice.Invoice;
        var notifications = new List<Notification>();
        var issueReceipt = false;

        try
        {
            // Returns the payment for the caller to enqueue notifications and the receipt after
            // saving. A provider error is swallowed and yields no notifications and no receipt.
            var (paidAt, paymentMethod, paidValue) = await fetchAndRecordGatewayChangesAsync(gatewayInvoice);

            // A payment is recorded only when both the paid date and the method are known.
            // Currency is always USD.
            if (paidAt.HasValue && paymentMethod.HasValue)
            {
                var payment = await paymentRepository.CreateAsync(
                    invoice.Id,
                    paidValue,
                    CurrencyTypes.USD,
                    paidAt.Value,
                    paymentMethod.Value
                );

                (notifications, issueReceipt) = await ConfirmPaymentForInvoiceAsync(gatewayInvoice, payment);
            }
        }
        catch (PaymentGatewayException)
        {
            // On a provider error only the fetch date, without time, is stamped. The save below
            // still runs.
            gatewayInvoice.FetchDate = timeService.GetDateNow().Date;
        }

        await dbContext.SaveChangesAsync();

        return (notifications, issueReceipt);
    }

    /// <summary>
    /// Checks a paid provider invoice for a refund or cancellation. Any payment data it returns is
    /// discarded.
    /// </summary>
    private async Task fetchRefundOfPaidGatewayInvoiceAsync(
        GatewayInvoice gatewayInvoice
    )
    {
        try
        {
            await fetchAndRecordGatewayChangesAsync(gatewayInvoice);
        }
        catch (PaymentGatewayException)
        {
            gatewayInvoice.FetchDate = timeService.GetDateNow().Date;
        }

        await dbContext.SaveChangesAsync();
    }

    private async Task<(DateTimeOffset? paidAt, PaymentMethodTypes? paymentMethod, decimal paidValue)> fetchAndRecordGatewayChangesAsync(
        GatewayInvoice gatewayInvoice
    )
    {
        // Captured before the fetch, which updates the entity, so that refund and cancel
        // operations are recorded once, on the transition only.
        var wasRefunded = gatewayInvoice.RefundDate != null;
        var wasCanceled = gatewayInvoice.Status == GatewayInvoiceStatus.Canceled;

        var payment = await paymentGatewayService.FetchInvoiceAndPaymentAsync(gatewayInvoice);

        if (!wasRefunded && gatewayInvoice.RefundDate != null)
        {
            await operationRecorder.RecordAsync(
                PaymentGatewayOperationEntry
                    .Success(PaymentGatewayOperationTypes.Refund, gatewayInvoice.PaymentGateway)
                    .WithValue(gatewayInvoice.TotalRefunded)
                    .ForGatewayInvoice(gatewayInvoice)
            );
        }

        if (!wasCanceled && gatewayInvoice.Status == GatewayInvoiceStatus.Canceled)
        {
            await operationRecorder.RecordAsync(
                PaymentGatewayOperationEntry
                    .Success(PaymentGatewayOperationTypes.CancelInvoice, gatewayInvoice.PaymentGateway)
                    .ForGatewayInvoice(gatewayInvoice)
            );
        }
        return payment;
    }

    /// <summary>
    /// Returns the card to auto-charge, or null. All conditions must hold: payments enabled,
    /// invoice pending (or draft with no pending plan change), card selected, due date set, a
    /// pending provider invoice, and the customer defaulting to card. The selected card itself may
    /// still be null.
    /// </summary>
    public async Task<Creditcard?> GetCreditcardIfExistsAutochargePaymentForInvoiceAsync(Invoice invoice)
    {
        var settings = paymentGatewaySettings.Get();
        if (!settings.General.Enabled)
        {
            return null;
        }

        if (invoice.Status == InvoiceStatus.Pending ||
            (invoice.Status == InvoiceStatus.Draft && invoice.Subscription.PendingBillingPlanId == null))
        {
            if (invoice.SelectedPaymentMethod == PaymentMethodTypes.Creditcard)
            {
                if (invoice.DueDate != null)
                {
                    var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);

                    if (gatewayInvoice != null)
                    {
                        var paymentGateway = gatewayInvoice.PaymentGateway;
                        var gatewayCustomer = await gatewayCustomerRepository
                            .SelectBySubscriptionAndGatewayWithSelectedCreditcardAsync(invoice.SubscriptionId, paymentGateway);

                        if (gatewayCustomer.DefaultPaymentMethodType == PaymentMethodTypes.Creditcard)
                        {
                            return gatewayCustomer.SelectedCreditcard;
                        }
                    }
                }
            }
        }

        return null;
    }

    public async Task<(List<Notification> notifications, bool issueReceipt)> ConfirmPaymentForInvoiceAsync(
        GatewayInvoice gatewayInvoice,
        Payment payment
    )
    {
        var invoice = gatewayInvoice.Invoice;

        // Guards against confirming twice. Status changes below are tracked, not saved.
        if (invoice.Status == InvoiceStatus.Paid)
        {
            throw exception.Api(ErrorCodes.INVOICE_PAID);
        }

        gatewayInvoice.UpdateDate = payment.Date;
        gatewayInvoice.ConclusionDate = payment.Date;

        if (gatewayInvoice.Status != GatewayInvoiceStatus.Paid)
        {
            gatewayInvoice.Status = GatewayInvoiceStatus.Paid;
        }

        if (invoice.Status == InvoiceStatus.Pending) // When draft, it is confirmed by succeded charge
        {
            invoice.Status = InvoiceStatus.Paid;
            business.AddEntityEvent(EventTypes.InvoicePaid, EntityTypes.Invoice, invoice.Id, invoice.SubscriptionSpecifier);
        }

        if (gatewayInvoice.BillingPlanId.HasValue)
        {
            // Deleted plans are included, so a payment for a plan removed after invoicing still
            // confirms.
            var billingPlan = await billingPlanRepository.SelectByIdAsync(gatewayInvoice.BillingPlanId.Value, includeDeleted: true);
            await ConfirmBillingPlanPaymentAsync(invoice, invoice.Subscription, billingPlan, payment.Value, gatewayInvoice.Discount, gatewayInvoice.AdditionalCharges);
        }

        var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(invoice.Subscription);
        await UpdateSubscriptionBlockStatusAsync(billingSettings, invoice);

        // Send notifications async
        var notifications = await notificationService.NotifyInvoiceChargeSuccessAsync(invoice);
        // Added to the context to be saved with the payment; the caller enqueues them after
        // saving.
        dbContext.Notifications.AddRange(notifications);

        await operationRecorder.RecordAsync(
            PaymentGatewayOperationEntry
                .Success(PaymentGatewayOperationTypes.Charge, gatewayInvoice.PaymentGateway)
                .WithValue(payment.Value)
                .ForGatewayInvoice(gatewayInvoice)
        );

        return (notifications, receiptConfig.Value.Enabled);
    }

    /// <summary>
    /// Does nothing unless the plan is the subscription's current or pending plan.
    /// </summary>
    public async Task ConfirmBillingPlanPaymentAsync(Invoice invoice, Subscription subscription, BillingPlan billingPlan, decimal paidValue, decimal discount, decimal additionalCharges = 0)
    {
        if (subscription.PendingBillingPlanId == billingPlan.Id || subscription.BillingPlanId == billingPlan.Id)
        {
            // For example, paid 90, discount 10 and charges 5 give a plan total of 95.
            var planTotal = paidValue + discount - additionalCharges; // prepaid invoice can have discount and additionalcharges
            if (subscription.PendingBillingPlanId == billingPlan.Id)
            {
                // Must run before the amount is overwritten below. For example, 50 last paid and a
                // discount of 20 give a change of +30.
                var creditsDelta = (discount - invoice.LastAmountPaidForPlan) * -1; // if negative, it is a charge, otherwise a credit
                subscription.BillingCredits += creditsDelta; // Only if it's a new plan, not for invoice updates
                subscription.BillingPlanId = billingPlan.Id;
                subscription.PendingBillingPlanId = null;

                business.AddEvent(EventTypes.BillingCreditsAddRemove, billingPlan, $"credits added: {creditsDelta}");

                if (billingPlan.IsPrepaid)
                {
                    await chargeRepository.CreatePlanAsync(invoice, billingPlan.Id, planTotal);
                }
            }

            // Recomputed on every confirmation of this plan, including when it is already the
            // current plan.
            invoice.Value = await chargeRepository.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id, planTotal);
            invoice.LastAmountPaidForPlan = planTotal;
        }
    }

    public async Task UpdateSubscriptionBlockStatusAsync(SubscriptionBillingSettingsDto billingSettings, Invoice invoice)
    {
#if SUBSCRIPTION_BLOCK_REASONS // another version's billing recurrency and blocking by reason: BillingService.GetPaidSubscriptionCountInDateRangeAsync/CreateSubscriptionRecurrencyAsync, Invoice.MonthDateTimeOffset/BillingSettingsFrozen, Subscription.BlockReason, BlockReasonType, SubscriptionService.TryToUnblockSubscriptionAsync are written nowhere; the site's model blocks only by the admin's IsBlocked, so nothing here has a record to read or write
        // Create recurrency if first paid invoice in the month
        var paidDocumentsInMonth = await billingService.GetPaidSubscriptionCountInDateRangeAsync(
            invoice.SubscriptionId,
            invoice.MonthDateTimeOffset,
            EntityTypes.Invoice,
            invoice.Id
        );

        if (paidDocumentsInMonth == 0)
        {
            await billingService.CreateSubscriptionRecurrencyAsync(
                billingSettings,
                EntityTypes.Invoice,
                invoice.Id,
                invoice.MonthDateTimeOffset
            );
        }

        // Set only once, so later confirmations keep the settings frozen at first payment.
        invoice.BillingSettingsFrozen ??= System.Text.Json.JsonSerializer.SerializeToDocument(billingSettings);

        if (
            (invoice.Subscription.BlockReason == BlockReasonType.NotCharged ||
             invoice.Subscription.BlockReason == BlockReasonType.OverdraftLimitReached) &&
            billingSettings.SubscriptionBlockCount == 0
        )
        {
            // Queries the database, where this invoice may still show as pending because nothing
            // is saved yet. It is therefore excluded while pending; any other pending or overdue
            // invoice keeps the block.
            var hasPendingDocuments = dbContext.Invoices.Any(
                i =>
                    i.SubscriptionId == invoice.SubscriptionId &&
                    !(i.Id == invoice.Id && i.Status == InvoiceStatus.Pending) &&
                    (i.Status == InvoiceStatus.Pending || i.Status == InvoiceStatus.Overdue)
            );

            if (!hasPendingDocuments)
            {
                await subscriptionService.TryToUnblockSubscriptionAsync(
                    new Subscription { Id = invoice.SubscriptionId },
                    null
                );
            }
        }
#else
        await Task.CompletedTask;
#endif
    }

    public async Task CancelAsync(GatewayInvoice gatewayInvoice)
    {
        // Status changes only after the provider call returns; a thrown error leaves it unchanged.
        // Not saved here.
        await paymentGatewayService.CancelInvoiceAsync(gatewayInvoice);
        gatewayInvoice.Status = GatewayInvoiceStatus.Canceled;
    }
}
