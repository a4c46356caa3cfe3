/*
 * Handles webhook calls from the Iugu payment gateway and the NFE.io service-invoice provider.
 * Each handler first checks that the feature is enabled in configuration. It then checks that the
 * sender's account or company id equals the configured one, and throws an API exception from
 * exceptionBuilder if either check fails. The Iugu handler only enqueues a background job with the
 * invoice id. The NFE.io handler loads the matching receipt and refreshes it through
 * receiptService before responding.
 */
using System.Threading.Tasks;
using Hangfire;
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// AllowAnonymous lifts the normal login requirement, and each action applies WebHookAuth with its
/// own provider specifier instead.
/// </summary>
[ApiController]
[AllowAnonymous]
[Route("api/webhooks")]
public class WebHooksController : Controller
{
    private readonly ExceptionBuilder exceptionBuilder;
    private readonly GatewayInvoiceService gatewayInvoiceService;
    private readonly ReceiptRepository receiptRepository;
    private readonly ReceiptService receiptService;
    private readonly ILogger<WebHooksController> logger;
    private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
    private readonly IOptions<InvoiceReceiptConfig> invoiceReceiptConfig;
    private readonly IOptions<NFEioConfig> nfeioConfig;
    private readonly IJobScheduler jobScheduler;

    public WebHooksController(ExceptionBuilder exceptionBuilder,
        GatewayInvoiceService gatewayInvoiceService,
        ReceiptRepository receiptRepository,
        ReceiptService receiptService,
        ILogger<WebHooksController> logger,
        IPaymentGatewaySettingsProvider paymentGatewaySettings,
        IOptions<InvoiceReceiptConfig> invoiceReceiptConfig,
        IOptions<NFEioConfig> nfeioConfig,
        IJobScheduler jobScheduler)
    {
        this.exceptionBuilder = exceptionBuilder;
        this.gatewayInvoiceService = gatewayInvoiceService;
        this.receiptRepository = receiptRepository;
        this.receiptService = receiptService;
        this.logger = logger;
        this.paymentGatewaySettings = paymentGatewaySettings;
        this.invoiceReceiptConfig = invoiceReceiptConfig;
        this.nfeioConfig = nfeioConfig;
        this.jobScheduler = jobScheduler;
    }

    /// <summary>
    /// Iugu sends form-encoded fields named like data[id], so each parameter is bound by an
    /// explicit FromForm name.
    /// </summary>
    [HttpPost("iugu/invoice/changed")]
    [Consumes("application/x-www-form-urlencoded")]
    [WebHookAuth(AuthorizationSpecifier.IuguAuth)]
    public void IuguInvoiceChanged(
        [FromForm(Name = "data[id]")] string invoiceId,
        [FromForm(Name = "data[account_id]")] string accountId,
        [FromForm(Name = "data[status]")] string status)
    {
        // Payments being disabled is checked before the account id, so a disabled site rejects
        // every Iugu call with the same error.
        if (!paymentGatewaySettings.Get().General.Enabled)
        {
            logger.LogError("Received Iugu Webhook but Payments are disabled");

            var paymentDisabled = exceptionBuilder.Api(Api.ErrorCodes.IuguPaymentsDisabled, null);
            throw paymentDisabled;
        }

        // This is an ordinal string comparison, so any difference in case or whitespace in the
        // account id is rejected.
        if (paymentGatewaySettings.Get().Iugu.AccountId != accountId)
        {
            logger.LogError("Received invalid account ID " + accountId + " in Iugu Webhook");

            var invalidId = exceptionBuilder.Api(Api.ErrorCodes.WebhookInvalidAccountId, new {accountId});
            throw invalidId;
        }

        // The status field is only logged here and is not passed on to the job.
        logger.LogInformation("Received Iugu webhook for invoice id " + invoiceId + " status " + status);

        // Enqueue returns without running the work, so the response does not wait for the job. The
        // job receives only the gateway type and the invoice id, with no cancellation token.
        jobScheduler.Enqueue<IPaymentGatewayJob>(j =>
            j.RunFetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes.Iugu, invoiceId, JobCancellationToken.Null));
    }

    /// <summary>
    /// ApiController binds this complex parameter from the request body.
    /// </summary>
    [HttpPost("nfeio/nfse/changed")]
    [WebHookAuth(AuthorizationSpecifier.NFEioAuth)]
    public async Task NFEioServiceInvoiceChanged(ServiceInvoiceResponse serviceInvoice)
    {
        if (!invoiceReceiptConfig.Value.Enabled)
        {
            logger.LogError("Received NFEio NFSe Webhook but Receipts are disabled");

            var receiptDisabled = exceptionBuilder.Api(Api.ErrorCodes.NFSeReceiptsDisabled, null);
            throw receiptDisabled;
        }

        // This webhook is accepted only when receipts are configured as NFSe.
        if (invoiceReceiptConfig.Value.ReceiptType != ReceiptTypes.NFSe)
        {
            logger.LogError($"Received NFEio NFSe Webhook but Receipt Types is {invoiceReceiptConfig.Value.ReceiptType}");
            
            var invalidReceiptType = exceptionBuilder.Api(Api.ErrorCodes.WebhookInvalidNFEioConfig, null);
            throw invalidReceiptType;
        }

        // If Provider is missing, receivedCompanyId is null and is still compared with the
        // configured CompanyId.
        string? receivedCompanyId = serviceInvoice.Provider?.Id;

        if (nfeioConfig.Value.CompanyId != receivedCompanyId)
        {
            logger.LogError("Received invalid company id " + receivedCompanyId + " in NFEio NFSe Webhook");

            var invalidCompanyId = exceptionBuilder.Api(Api.ErrorCodes.WebhookInvalidCompanyId, new {receivedCompanyId});
            throw invalidCompanyId;
        }

        // The receipt is found by the NFE.io invoice id stored as its gateway key.
        Receipt receipt = await receiptRepository.SelectByGatewayKeyAsync(ReceiptGatewayTypes.NFEio, serviceInvoice.Id);

        try
        {
            await receiptService.FetchAsync(receipt);
        }
        catch (NFEioClientException ex)
        {
            logger.LogError(ex, "Webhook-triggered NFSe fetch failed for receipt {ReceiptId}", receipt.Id);
            var apiEx = exceptionBuilder.Api(Api.ErrorCodes.NFSeFetchFailed, null);
            throw apiEx;
        }
    }
}
