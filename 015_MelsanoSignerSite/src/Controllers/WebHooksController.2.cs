/*
 * Receives webhook posts from a payment gateway and from an invoice-issuing service, each route
 * guarded by its own WebHookAuth specifier. Before acting, each handler rechecks the feature
 * switches and identifiers from IOptions and rejects the call with an API error. A payment notice
 * is handed to a background job, while a service-invoice notice refreshes the matching receipt
 * during the request.
 */
#region

using Hangfire;
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Jobs;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

#endregion

namespace Melsano.Signer.Site.Controllers;

[AllowAnonymous]
[ApiController]
[Route("api/webhooks")]
public class WebHooksController(
    ExceptionBuilder exceptionBuilder,
    GatewayInvoiceService gatewayInvoiceService,
    ReceiptRepository receiptRepository,
    ReceiptService receiptService,
    ILogger<WebHooksController> logger,
    IOptions<PaymentGatewayConfig> paymentGatewayConfig,
    IOptions<IuguConfig> iuguConfig,
    IOptions<InvoiceReceiptConfig> invoiceReceiptConfig,
    IOptions<NFEioConfig> nfeioConfig,
    IJobScheduler jobScheduler)
    : Controller
{
    [HttpPost("iugu/invoice/changed")]
    [Consumes("application/x-www-form-urlencoded")]
    [WebHookAuth(AuthorizationSpecifier.IuguAuth)]
    public void IuguInvoiceChanged(
        [FromForm(Name = "data[id]")] string invoiceId,
        [FromForm(Name = "data[account_id]")] string accountId,
        [FromForm(Name = "data[status]")] string status)
    {
        // The feature switch is checked before the account id, so a disabled gateway is reported
        // as such even when the id is also wrong.
        if(!paymentGatewayConfig.Value.Enabled)
        {
            logger.LogError("Received Iugu Webhook but Payments are disabled");
            throw exceptionBuilder.Api(ErrorCodes.PaymentGatewayDisabled);
        }

        // The posted account id must equal the configured one exactly, and a mismatch is rejected
        // with that id echoed in the error data.
        if(iuguConfig.Value.AccountId != accountId)
        {
            logger.LogError($"Received invalid account ID {accountId} in Iugu Webhook");
            throw exceptionBuilder.Api(ErrorCodes.InvalidPaymentGatewayAccountId, new { accountId });
        }

        logger.LogInformation($"Received Iugu webhook for invoice id {invoiceId} status {status}");

        // The handler returns after enqueuing, so fetching the invoice and confirming payment
        // happen in the job, and the posted status is only logged. JobCancellationToken.Null is
        // the usual Hangfire placeholder for the token supplied when the job runs.
        jobScheduler.Enqueue<IPaymentGatewayJob>(j =>
            j.RunFetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes.Iugu, invoiceId, JobCancellationToken.Null)
        );
    }

    [HttpPost("nfeio/nfse/changed")]
    [WebHookAuth(AuthorizationSpecifier.NFEioAuth)]
    public async Task NFEioServiceInvoiceChanged(ServiceInvoiceResponse serviceInvoice)
    {
        if(!invoiceReceiptConfig.Value.Enabled)
        {
            logger.LogError("Received NFEio NFSe Webhook but Receipts are disabled");
            throw exceptionBuilder.Api(ErrorCodes.ReceiptsDisabled);
        }

        // Only NFSe receipts come from this route, so any other configured receipt type makes the
        // notice unusable.
        if(invoiceReceiptConfig.Value.ReceiptType != ReceiptTypes.NFSe)
        {
            logger.LogError($"Received NFEio NFSe Webhook but Receipt Types is {invoiceReceiptConfig.Value.ReceiptType}");
            throw exceptionBuilder.Api(ErrorCodes.ReceiptsNotNFSeType);
        }

        // Provider may be absent, and the resulting id still goes through the company check.
        var companyId = serviceInvoice.Provider?.Id;
        if(nfeioConfig.Value.CompanyId != companyId)
        {
            logger.LogError($"Received invalid company id {companyId} in NFEio NFSe Webhook");
            throw exceptionBuilder.Api(ErrorCodes.NFEioInvalidCompanyId, new { companyId });
        }

        // The receipt is found by the service-invoice id under the NFEio gateway type.
        var receipt = await receiptRepository.SelectByGatewayKeyAsync(ReceiptGatewayTypes.NFEio, serviceInvoice.Id);

        // Only NFEioClientException is logged and turned into ReceiptFetchFailed, and other
        // exceptions propagate unchanged.
        try
        {
            await receiptService.FetchAsync(receipt);
        }
        catch(NFEioClientException ex)
        {
            logger.LogError(ex, "Webhook-triggered NFSe fetch failed for receipt {ReceiptId}", receipt.Id);
            throw exceptionBuilder.Api(ErrorCodes.ReceiptFetchFailed);
        }
    }
}
