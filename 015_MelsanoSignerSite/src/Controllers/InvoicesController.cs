/*
 * Serves the invoice endpoints under api/invoices. They list and show invoices, their
 * transactions, summaries and totals, start Pix, bank slip and credit card payments, issue and
 * cancel receipts, stream payment and receipt files, and queue background jobs for gateway
 * invoices. Most actions load the invoice first and then check a permission against its
 * Subscription, so the check can only run after the lookup. Other actions rely on the
 * RequirePermission or AuthorizeByAccessTicket attributes instead. Feature gates differ by area:
 * billing reads check billingConfig, payment actions call EnsureBillingAndPaymentsEnabled, and
 * receipt issue and cancel check receiptConfig.
 */
using System.ComponentModel.DataAnnotations;
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/invoices")]
public class InvoicesController : BusinessController
{
    private readonly InvoiceService invoiceService;
    private readonly InvoiceRepository invoiceRepository;
    private readonly SubscriptionService subscriptionService;
    /// <summary>
    /// Converts the loaded entities into the API models that the actions return.
    /// </summary>
    private readonly ModelConverter mc;
    private readonly TransactionRepository transactionRepository;
    private readonly GatewayCustomerService gatewayCustomerService;
    private readonly IAuthorizationService authService;
    private readonly IOptions<InvoiceReceiptConfig> receiptConfig;
    private readonly ReceiptService receiptService;
    private readonly ReceiptRepository receiptRepository;
    private readonly PaymentService paymentService;
    private readonly GatewayInvoiceService gatewayInvoiceService;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly ExceptionBuilder exception;
    private readonly IOptions<BillingConfig> billingConfig;
    private readonly IJobScheduler jobScheduler;

    /// <summary>
    /// All collaborators come from dependency injection, and businessService is handed to the base
    /// BusinessController.
    /// </summary>
    public InvoicesController(BusinessService businessService, InvoiceService invoiceService, InvoiceRepository invoiceRepository, SubscriptionService subscriptionService, ModelConverter modelConverter, TransactionRepository transactionRepository, GatewayCustomerService gatewayCustomerService, IAuthorizationService authService, PaymentService paymentService, GatewayInvoiceService gatewayInvoiceService, IOptions<AppGeneralConfig> appGeneralConfig, IOptions<InvoiceReceiptConfig> receiptConfig, ReceiptService receiptService, ReceiptRepository receiptRepository, ExceptionBuilder exception, IOptions<BillingConfig> billingConfig, IJobScheduler jobScheduler)
        : base(businessService)
    {
        this.invoiceService = invoiceService;
        this.invoiceRepository = invoiceRepository;
        this.subscriptionService = subscriptionService;
        mc = modelConverter;
        this.transactionRepository = transactionRepository;
        this.gatewayCustomerService = gatewayCustomerService;
        this.authService = authService;
        this.receiptConfig = receiptConfig;
        this.receiptService = receiptService;
        this.receiptRepository = receiptRepository;
        this.paymentService = paymentService;
        this.gatewayInvoiceService = gatewayInvoiceService;
        this.appGeneralConfig = appGeneralConfig;
        this.exception = exception;
        this.billingConfig = billingConfig;
        this.jobScheduler = jobScheduler;
    }

    /// <summary>
    /// The organizationId route segment is optional, and a null value goes straight to
    /// GetOrInferOrganizationAsync. The subscription it returns scopes both the permission check
    /// and the paginated query.
    /// </summary>
    [HttpGet("organization/{organizationId?}")]
    public async Task<PaginatedSearchResponse<InvoiceModel>> ListInvoicesPaginated(Guid? organizationId, [FromQuery] PaginatedSearchParams searchParams)
    {
        // The gate runs before any lookup, so a disabled billing feature always yields
        // FeatureCurrentlyNotAvailable, even for an id that does not exist.
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        await authService.RequirePermissionAsync(User, sub, Permissions.ListInvoices);
        return await invoiceRepository.SelectPaginatedAsync(sub.Id, searchParams);
    }

    [HttpGet("{invoiceId}")]
    public async Task<InvoiceDetailsModel> GetInvoice(int invoiceId)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        // The invoice must be loaded before authorization, because the subscription to check comes
        // from the invoice itself.
        var invoice = await invoiceRepository.SelectWithPaymentsByIdAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ListInvoices);
        Creditcard? creditcard = null;
        // The credit card lookup happens only when the invoice has no ChargeInvoiceJobId.
        // Otherwise creditcard stays null and the model is built without it.
        if (string.IsNullOrEmpty(invoice.ChargeInvoiceJobId))
        {
            creditcard = await gatewayInvoiceService.GetCreditcardIfExistsAutochargePaymentForInvoiceAsync(invoice);
        }
        // Receipts come from a separate query and go to the converter together with the current
        // User.
        var receipts = await receiptRepository.SelectByInvoiceIdAsync(invoiceId);
        return mc.ToModel(invoice, User, creditcard, receipts);
    }

    [HttpGet("{invoiceId}/transactions")]
    public async Task<PaginatedSearchResponse<TransactionListItemModel>> ListTransactionsPaginated(int invoiceId, [FromQuery] TransactionsPaginatedSearchParams searchParams)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        // A plain load is enough here, because only the invoice's Subscription is needed and the
        // transactions are paged by invoiceId.
        var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ListInvoices);
        return await transactionRepository.SelectPaginatedAsync(invoiceId, searchParams);
    }

    [HttpGet("summary")]
    public async Task<InvoiceSummaryModel?> GetInvoiceSummary([Required, FromQuery] int year, [Required, FromQuery] int month, [FromQuery] Guid? organizationId)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
        // This read requires ManageBillingSubscriptions, while the other read actions in this
        // controller require ListInvoices.
        await authService.RequirePermissionAsync(User, sub, Permissions.ManageBillingSubscriptions);
        var invoice = await invoiceService.GetAsync(year, month, sub.Id);
        // When no invoice exists for the given year, month and subscription, the action returns
        // null instead of throwing.
        return invoice == null ? null : mc.ToSummaryModel(invoice);
    }

    [HttpGet("{invoiceId}/complete-summary")]
    public async Task<InvoiceCompleteSummaryModel> GetCompleteSummary(int invoiceId)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ListInvoices);
        return await invoiceService.GetCompleteSummaryAsync(invoice);
    }

    [HttpGet("{invoiceId}/totals")]
    public async Task<List<InvoiceTotalModel>> GetTotals(int invoiceId)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ListInvoices);
        return await invoiceService.GetInvoiceTotalsAsync(invoice);
    }

    /// <summary>
    /// Authorization comes only from the attribute, because the invoice is never loaded here. The
    /// service receives just the id and the request.
    /// </summary>
    [HttpPut("{invoiceId}/payment")]
    [RequirePermission(Permissions.ManageInvoices, true)]
    public async Task UpdateInvoiceStatus(int invoiceId, UpdateInvoicePaymentStatusRequest request)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.FeatureCurrentlyNotAvailable);
        }

        await invoiceService.UpdateInvoiceStatusAsync(invoiceId, request);
    }

    [HttpGet("{invoiceId}/payments/pix")]
    public async Task<InvoicePixModel?> GetPixPaymentDetailsForInvoice(int invoiceId)
    {
        // Payment actions use this combined check in place of the plain billingConfig gate.
        paymentService.EnsureBillingAndPaymentsEnabled();
        // The invoice is loaded with its gateway invoices because GetPendingGatewayInvoice
        // inspects them.
        var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.PayInvoices);

        // This GET never creates a gateway invoice. With none pending it returns null, and the
        // POST to the same path is the action that creates one.
        var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);
        if (gatewayInvoice == null)
            return null;

        // Validation uses the pending gateway invoice's BillingPlanId and runs before any ticket
        // is generated.
        gatewayInvoiceService.ValidateInvoiceForPayments(invoice, gatewayInvoice.BillingPlanId);

        var pixTicket = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.Pix);

        return mc.ToModel(gatewayInvoice, pixTicket);
    }

    [HttpPost("{invoiceId}/payments/creditcard")]
    public async Task<CreditcardModel> PayInvoiceCreditcard(int invoiceId, CreditcardPayInvoiceRequest request)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();
        var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.PayInvoices);

        // The payment service does all the card work, so this action only gates, loads and
        // authorizes.
        return await paymentService.PayInvoiceWithCreditcardAsync(invoice, request);
    }

    [HttpPost("{invoiceId}/payments/pix")]
    public async Task<InvoicePixModel> GeneratePixPaymentForInvoice(int invoiceId)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();
        var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.PayInvoices);
        // Reuses an existing gateway invoice or creates one. It runs before the payment method is
        // switched to Pix, so the model always has a gateway invoice to render.
        var gatewayInvoice = await gatewayInvoiceService.GetOrCreateAsync(invoice);

        await invoiceService.ChangeInvoiceSelectedPaymentMethodAsync(invoice, PaymentMethodTypes.Pix, true);

        var pixTicket = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.Pix);

        return mc.ToModel(gatewayInvoice, pixTicket);
    }

    [HttpPost("{invoiceId}/payments/bankslip")]
    public async Task<TicketModel> GenerateBankslipPaymentForInvoice(int invoiceId)
    {
        paymentService.EnsureBillingAndPaymentsEnabled();
        var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.PayInvoices);
        // The result is discarded. The call only makes sure a gateway invoice exists before the
        // bank slip ticket is issued.
        await gatewayInvoiceService.GetOrCreateAsync(invoice);

        await invoiceService.ChangeInvoiceSelectedPaymentMethodAsync(invoice, PaymentMethodTypes.BankSlip, true);
        
        // Unlike Pix, the bank slip response carries only the ticket location.
        return new TicketModel
        {
            Location = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.BankSlip)
        };
    }

    /// <summary>
    /// Shared by the payment file downloads. With preview the file goes out without a download
    /// name, so a browser can show it inline. Otherwise fileName makes the response an attachment.
    /// </summary>
    private async Task<IActionResult> getPaymentFileAsync(int invoiceId, PaymentMethodTypes type, bool preview)
    {
        var (stream, fileName, contentType) = await invoiceService.GetPaymentMethodFileAsync(invoiceId, type);

        if (preview)
        {
            return File(stream, contentType);
        }

        return File(stream, contentType, fileName);
    }

    /// <summary>
    /// These download actions are authorized by access ticket rather than by the user's
    /// permissions. The Pix QR code defaults to preview, while receipt PDFs default to download.
    /// </summary>
    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/payments/pix/qr-code")]
    public async Task<IActionResult> DownloadPixPaymentFile(int invoiceId, bool preview = true)
    {
        return await getPaymentFileAsync(invoiceId, PaymentMethodTypes.Pix, preview);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/payments/bankslip")]
    public async Task<IActionResult> DownloadBankSlipPaymentFile(int invoiceId, bool preview = true)
    {
        return await getPaymentFileAsync(invoiceId, PaymentMethodTypes.BankSlip, preview);
    }

    [HttpPost("{invoiceId}/receipts")]
    [RequirePermission(Permissions.ManageReceipts, true)]
    public async Task<ReceiptModel> IssueReceipt(int invoiceId)
    {
        // Receipts have their own gate and error code. The billing flag is not consulted for issue
        // or cancel.
        if (!receiptConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.InvoiceReceiptsNotEnabled);
        }

        // The invoice is loaded with its receipts for the issue call. Access is controlled only by
        // the ManageReceipts attribute, with no per-subscription check.
        var invoice = await invoiceRepository.SelectWithReceiptsByIdAsync(invoiceId);
        var receipt = await receiptService.IssueAsync(invoice);

        return mc.ToModel(receipt);
    }

    [HttpDelete("{invoiceId}/receipts")]
    [RequirePermission(Permissions.ManageReceipts, true)]
    public async Task CancelReceipt(int invoiceId)
    {
        if (!receiptConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.InvoiceReceiptsNotEnabled);
        }

        // Cancellation works from the invoice id alone, without loading the invoice here.
        await receiptService.CancelByInvoiceIdAsync(invoiceId);
    }

    [HttpGet("{invoiceId}/receipts/ticket")]
    public async Task<TicketModel?> GetReceiptTicket(int invoiceId, [FromQuery] ReceiptMimeTypes type, [FromQuery] Guid? receiptId)
    {

        // No feature gate runs before this lookup. Only the ListReceipts permission on the
        // invoice's subscription is checked.
        var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
        await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ListReceipts);
        
        return new TicketModel
        {
            Location = receiptService.GenerateDownloadTicket(invoiceId, type, receiptId)
        };
    }

    /// <summary>
    /// receiptId defaults to null for the invoice-level routes and is set by the routes that carry
    /// a receipt id segment.
    /// </summary>
    private async Task<IActionResult> getReceiptFileAsync(int invoiceId, ReceiptMimeTypes type, bool preview, Guid? receiptId = null)
    {
        var (stream, fileName, contentType) = await receiptService.GetReceiptFileAsync(invoiceId, type, receiptId);

        if (preview)
        {
            return File(stream, contentType);
        }

        return File(stream, contentType, fileName);
    }

    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/receipts/pdf")]
    public async Task<IActionResult> DownloadReceiptPdfFile(int invoiceId, bool preview = false)
    {
        return await getReceiptFileAsync(invoiceId, ReceiptMimeTypes.Pdf, preview);
    }
    
    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/receipts/xml")]
    public async Task<IActionResult> DownloadReceiptXmlFile(int invoiceId)
    {
        // XML receipts are always sent as attachments, because preview is fixed to false.
        return await getReceiptFileAsync(invoiceId, ReceiptMimeTypes.Xml, false);
    }

    /// <summary>
    /// This overload and the XML one below it are the same as the invoice-level routes, but they
    /// pass the receipt id taken from the path.
    /// </summary>
    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/receipts/{receiptId}/pdf")]
    public async Task<IActionResult> DownloadReceiptPdfFile(int invoiceId, Guid receiptId, bool preview = false)
    {
        return await getReceiptFileAsync(invoiceId, ReceiptMimeTypes.Pdf, preview, receiptId);
    }
    
    [AuthorizeByAccessTicket]
    [HttpGet("{invoiceId}/receipts/{receiptId}/xml")]
    public async Task<IActionResult> DownloadReceiptXmlFile(int invoiceId, Guid receiptId)
    {
        return await getReceiptFileAsync(invoiceId, ReceiptMimeTypes.Xml, false, receiptId);
    }

    [HttpPost("gateway-invoices")]
    [RequirePermission(Permissions.ManageInvoices, true)]
    public string RetryGenerateGatewayInvoices(RetryGenerateGatewayInvoicesRequest request)
    {
        // One job is queued for the whole id list, and the request returns at once with that job's
        // id instead of waiting for the gateway work.
        return jobScheduler.Enqueue<IPaymentGatewayJob>(j => j.RunRetryGenerateGatewayInvoicesAsync(request.Ids, JobCancellationToken.Null));
    }

    [HttpPost("gateway-invoices/recover")]
    [RequirePermission(Permissions.ManageInvoices, true)]
    public List<string> RecoverGatewayInvoices(RetryGenerateGatewayInvoicesRequest request)
    {
        // Collects one id per queued job in input order. For example, Ids [3, 7] give two jobs and
        // a two-item list, and an empty Ids list gives an empty result.
        var recurringJobsIds = new List<string>();
        foreach (var id in request.Ids)
        {
            // Each loop iteration has its own id variable, so every queued expression captures its
            // own invoice id and not the last one.
            recurringJobsIds.Add(jobScheduler.Enqueue<IGenerateGatewayInvoiceJob>(j => j.RunAsync(id, JobCancellationToken.Null)));
        }
        return recurringJobsIds;
    }
}
