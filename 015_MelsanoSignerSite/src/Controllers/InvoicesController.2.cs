/*
 * An ASP.NET Core API controller under api/invoices that serves billing invoices. It lists
 * invoices and returns details, summaries and totals; it takes payment by Pix, bank slip or credit
 * card; it issues and cancels receipts, serves payment and receipt files, and queues gateway
 * invoice generation as background jobs. Most actions first check a configuration switch for
 * billing, payments or receipts. They then load the organization or invoice, require a permission
 * on its subscription, and hand the work to repositories and services. Ticket actions return a
 * download location, while the file actions are authorized by access ticket rather than by a
 * subscription permission check.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Signer.Api.Invoices;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api.Receipts;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Every action is routed under api/invoices, and the shared BusinessService goes to the base
/// controller.
/// </summary>
[ApiController]
[Route("api/invoices")]
public class InvoicesController : BusinessController
{
	private readonly InvoiceService invoiceService;
	private readonly InvoiceRepository invoiceRepository;
	private readonly SubscriptionService subscriptionService;
	private readonly ModelConverter mc;
	private readonly TransactionRepository transactionRepository;
	private readonly GatewayCustomerService gatewayCustomerService;
	private readonly IAuthorizationService authService;
	private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;
	private readonly IOptions<InvoiceReceiptConfig> receiptConfig;
	private readonly ReceiptService receiptService;
	private readonly ReceiptRepository receiptRepository;
	private readonly PaymentService paymentService;
	private readonly GatewayInvoiceService gatewayInvoiceService;
	private readonly IOptions<AppGeneralConfig> appGeneralConfig;
	/// <summary>
	/// Builds the API errors thrown when the billing or receipt switch is off.
	/// </summary>
	private readonly ExceptionBuilder exception;
	private readonly IOptions<BillingConfig> billingConfig;
	private readonly IJobScheduler jobScheduler;

	public InvoicesController(BusinessService businessService,
					 InvoiceService invoiceService,
					 InvoiceRepository invoiceRepository,
					 SubscriptionService subscriptionService,
					 ModelConverter modelConverter,
					 TransactionRepository transactionRepository,
					 GatewayCustomerService gatewayCustomerService,
					 IAuthorizationService authService,
					 PaymentService paymentService,
					 GatewayInvoiceService gatewayInvoiceService,
					 IOptions<AppGeneralConfig> appGeneralConfig,
					 IOptions<PaymentGatewayConfig> paymentGatewayConfig,
					 IOptions<InvoiceReceiptConfig> receiptConfig,
					 ReceiptService receiptService,
					 ReceiptRepository receiptRepository,
					 ExceptionBuilder exception,
					 IOptions<BillingConfig> billingConfig,
					 IJobScheduler jobScheduler
					 ) : base(businessService)
	{
		this.invoiceService = invoiceService;
		this.invoiceRepository = invoiceRepository;
		this.subscriptionService = subscriptionService;
		this.mc = modelConverter;
		this.transactionRepository = transactionRepository;
		this.gatewayCustomerService = gatewayCustomerService;
		this.authService = authService;
		this.paymentGatewayConfig = paymentGatewayConfig;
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

	[HttpGet("organization/{organizationId?}")]
	public async Task<PaginatedSearchResponse<InvoiceModel>> ListInvoicesPaginated(Guid? organizationId, [FromQuery] PaginatedSearchParams searchParams)
	{
		// The billing switch is checked before any lookup or permission check, so when billing is
		// off every caller gets BillingIsTurnedOff, authorized or not.
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		// The route segment is optional, so organizationId may be null. The subscription returned
		// here is used for the permission check, and its Id scopes the paginated query.
		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
		await authService.RequirePermissionAsync(User, sub, Permissions.ReadInvoice);

		var response = await invoiceRepository.SelectPaginatedAsync(sub.Id, searchParams);
		return response;
	}

	[HttpGet("{invoiceId}")]
	public async Task<InvoiceDetailsModel> GetInvoice(int invoiceId)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		// The invoice is loaded together with its payments. The permission is checked afterwards
		// against the subscription the invoice belongs to.
		var invoice = await invoiceRepository.SelectWithPaymentsByIdAsync(invoiceId);

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ReadInvoice);

		Creditcard creditcard = null;

		// The autocharge credit card is looked up only when the invoice has no ChargeInvoiceJobId.
		// When a job id is set, creditcard stays null and is passed to the converter as null.
		if (string.IsNullOrEmpty(invoice.ChargeInvoiceJobId))
			creditcard = await gatewayInvoiceService.GetCreditcardIfExistsAutochargePaymentForInvoiceAsync(invoice);

		List<Receipt> retorno;
		// Receipts are selected by invoice id and passed to the converter along with the invoice,
		// the user and the card.
		var receipts = await receiptRepository.SelectByInvoiceIdAsync(invoiceId);
		retorno = receipts;

		InvoiceDetailsModel model = null;
		model = mc.ToModel(invoice, User, creditcard, retorno);

		return model;
	}

	[HttpGet("{invoiceId}/transactions")]
	public async Task<PaginatedSearchResponse<TransactionListItemModel>> ListTransactionsPaginated(int invoiceId, [FromQuery] TransactionsPaginatedSearchParams searchParams)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		Invoice invoice;
		// The local named sub holds the invoice itself. It is loaded only to reach its
		// Subscription for the permission check, and transactions are then queried by invoiceId.
		var sub = await invoiceRepository.SelectByIdAsync(invoiceId);
		invoice = sub;

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ReadInvoice);

		var response = await transactionRepository.SelectPaginatedAsync(invoiceId, searchParams);
		return response;
	}

	[HttpGet("summary")]
	public async Task<InvoiceSummaryModel> GetInvoiceSummary([Required][FromQuery] int year, [Required][FromQuery] int month, [FromQuery] Guid? organizationId)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
		// This summary requires ManageSubscriptionPlan, unlike the other reads in this controller,
		// which require ReadInvoice.
		await authService.RequirePermissionAsync(User, sub, Permissions.ManageSubscriptionPlan);
		Invoice invoice;
		var invoiceData = await invoiceService.GetAsync(year, month, sub.Id);
		invoice = invoiceData;
		// When no invoice exists for the given year, month and subscription, the action returns
		// null instead of calling the converter.
		return invoice == null ? null : mc.ToSummaryModel(invoice);
	}

	[HttpGet("{invoiceId}/complete-summary")]
	public async Task<InvoiceCompleteSummaryModel> GetCompleteSummary(int invoiceId)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ReadInvoice);

		var retorno = await invoiceService.GetCompleteSummaryAsync(invoice);
		return retorno;
	}

	[HttpGet("{invoiceId}/totals")]
	public async Task<List<InvoiceTotalModel>> GetTotals(int invoiceId)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ReadInvoice);

		var retorno = await invoiceService.GetInvoiceTotalsAsync(invoice);
		return retorno;
	}

	[HttpPut("{invoiceId}/payment")]
	[RequirePermission(Permissions.InvoiceUpdate)]
	public async Task UpdateInvoiceStatus(int invoiceId, UpdateInvoicePaymentStatusRequest request)
	{
		if (!billingConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.BillingIsTurnedOff);

		// No invoice is loaded here. Authorization comes only from the RequirePermission
		// attribute, and the status change is left to the service.
		await invoiceService.UpdateInvoiceStatusAsync(invoiceId, request);
	}

	[HttpGet("{invoiceId}/payments/pix")]
	public async Task<InvoicePixModel> GetPixPaymentDetailsForInvoice(int invoiceId)
	{
		// Payment actions use this combined check instead of the plain billing switch.
		paymentService.EnsureBillingAndPaymentsEnabled();

		var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);

		// Every payment action requires InvoiceListSummary on the invoice's subscription.
		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.InvoiceListSummary);

		// Only a pending gateway invoice is shown. If none exists the action returns null and
		// creates nothing, unlike the POST Pix action, which calls GetOrCreateAsync.
		var gatewayInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);

		if (gatewayInvoice == null)
			return null;

		// The invoice is validated against the pending gateway invoice's BillingPlanId before a
		// download ticket is issued.
		gatewayInvoiceService.ValidateInvoiceForPayments(invoice, gatewayInvoice.BillingPlanId);

		var ticket = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.Pix);
		return mc.ToModel(gatewayInvoice, ticket);
	}

	[HttpPost("{invoiceId}/payments/creditcard")]
	public async Task<CreditcardModel> PayInvoiceCreditcard(int invoiceId, CreditcardPayInvoiceRequest request)
	{
		paymentService.EnsureBillingAndPaymentsEnabled();

		var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.InvoiceListSummary);

		// The invoice is loaded with its gateway invoices, and the whole charge is delegated to
		// the payment service.
		var response = await paymentService.PayInvoiceWithCreditcardAsync(invoice, request);

		return response;
	}

	[HttpPost("{invoiceId}/payments/pix")]
	public async Task<InvoicePixModel> GeneratePixPaymentForInvoice(int invoiceId)
	{
		paymentService.EnsureBillingAndPaymentsEnabled();

		var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.InvoiceListSummary);

		// The gateway invoice is obtained or created first, then Pix is recorded as the selected
		// payment method. The response combines the gateway invoice with a Pix download ticket.
		var gatewayInvoice = await gatewayInvoiceService.GetOrCreateAsync(invoice);
		await invoiceService.ChangeInvoiceSelectedPaymentMethodAsync(invoice, PaymentMethodTypes.Pix, true);

		var ticket = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.Pix);
		return mc.ToModel(gatewayInvoice, ticket);
	}

	[HttpPost("{invoiceId}/payments/bankslip")]
	public async Task<TicketModel> GenerateBankslipPaymentForInvoice(int invoiceId)
	{
		paymentService.EnsureBillingAndPaymentsEnabled();

		var invoice = await invoiceRepository.SelectByIdWithGatewayInvoicesAsync(invoiceId);

		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.InvoiceListSummary);

		// The returned gateway invoice is discarded; only ensuring that it exists matters here.
		// The response carries just the bank slip ticket location.
		await gatewayInvoiceService.GetOrCreateAsync(invoice);
		await invoiceService.ChangeInvoiceSelectedPaymentMethodAsync(invoice, PaymentMethodTypes.BankSlip, true);

		return new TicketModel()
		{
			Location = invoiceService.GeneratePaymentMethodDownloadTicket(invoiceId, PaymentMethodTypes.BankSlip)
		};
	}

	/// <summary>
	/// When preview is true, File is called without a download name, so no attachment disposition
	/// is set. Otherwise the service's filename is used, so the browser downloads the file.
	/// </summary>
	private async Task<IActionResult> getPaymentFileAsync(int invoiceId, PaymentMethodTypes type, bool preview)
	{
		var (stream, downloadFilename, contentType) = await invoiceService.GetPaymentMethodFileAsync(invoiceId, type);

		if (preview)
			return File(stream, contentType);
		else
			return File(stream, contentType, downloadFilename);
	}

	/// <summary>
	/// Pix and bank slip files default to preview, while receipt PDFs default to download.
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
	[RequirePermission(Permissions.InvoiceIssueReceipt)]
	public async Task<ReceiptModel> IssueReceipt(int invoiceId)
	{
		// Receipts have their own switch, and the billing switch is not checked here.
		if (!receiptConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.ReceiptIsTurnedOff);

		Invoice invoice;
		Receipt receipt;
		// The invoice is loaded with its existing receipts before IssueAsync runs. The permission
		// comes only from the attribute.
		var resultadoInvoice = await invoiceRepository.SelectWithReceiptsByIdAsync(invoiceId);
		invoice = resultadoInvoice;

		var resultadoReceipt = await receiptService.IssueAsync(invoice);
		receipt = resultadoReceipt;

		return mc.ToModel(receipt);
	}

	[HttpDelete("{invoiceId}/receipts")]
	[RequirePermission(Permissions.InvoiceIssueReceipt)]
	public async Task CancelReceipt(int invoiceId)
	{
		if (!receiptConfig.Value.Enabled)
			throw exception.Api(ErrorCodes.ReceiptIsTurnedOff);

		// Cancellation goes straight to the service by invoice id, without loading the invoice in
		// this action.
		await receiptService.CancelByInvoiceIdAsync(invoiceId);
	}

	[HttpGet("{invoiceId}/receipts/ticket")]
	public async Task<TicketModel> GetReceiptTicket(int invoiceId, [FromQuery] ReceiptMimeTypes type, [FromQuery] Guid? receiptId)
	{
		// No feature switch is checked here; only ReadInvoiceReceipt is required. receiptId may be
		// null and is passed through unchanged.
		var invoice = await invoiceRepository.SelectByIdAsync(invoiceId);
		await authService.RequirePermissionAsync(User, invoice.Subscription, Permissions.ReadInvoiceReceipt);

		return new TicketModel()
		{
			Location = receiptService.GenerateDownloadTicket(invoiceId, type, receiptId)
		};
	}

	/// <summary>
	/// Invoice-level routes leave receiptId null, and the receipt-specific routes pass theirs
	/// through.
	/// </summary>
	private async Task<IActionResult> getReceiptFileAsync(int invoiceId, ReceiptMimeTypes type, bool preview, Guid? receiptId = null)
	{
		var (stream, downloadFilename, contentType) = await receiptService.GetReceiptFileAsync(invoiceId, type, receiptId);

		if (preview)
			return File(stream, contentType);
		else
			return File(stream, contentType, downloadFilename);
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
		// XML receipts are always sent as an attachment, because preview is fixed to false.
		return await getReceiptFileAsync(invoiceId, ReceiptMimeTypes.Xml, false);
	}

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
	[RequirePermission(Permissions.InvoiceUpdate)]
	public string RetryGenerateGatewayInvoices(RetryGenerateGatewayInvoicesRequest request)
	{
		// A single job receives all the ids, and only its job id is returned, before any work
		// runs. Hangfire supplies the real cancellation token in place of
		// JobCancellationToken.Null when it executes the job.
		var jobId = jobScheduler.Enqueue<IPaymentGatewayJob>(j => j.RunRetryGenerateGatewayInvoicesAsync(request.Ids, Hangfire.JobCancellationToken.Null));
		return jobId;
	}

	[HttpPost("gateway-invoices/recover")]
	[RequirePermission(Permissions.InvoiceUpdate)]
	public List<string> RecoverGatewayInvoices(RetryGenerateGatewayInvoicesRequest request)
	{
		// One job is enqueued per id, so the returned job ids follow the order of request.Ids.
		// Three ids yield three job ids, and duplicates yield duplicate jobs.
		List<string> retorno = new();
		foreach (var id in request.Ids)
		{
			// Each enqueue captures the current id in the job expression, so each job receives its
			// own id.
			var jobId = jobScheduler.Enqueue<IGenerateGatewayInvoiceJob>(j => j.RunAsync(id, Hangfire.JobCancellationToken.Null));
			retorno.Add(jobId);
		}
		return retorno;
	}
}
