/*
 * Routes receipt operations to the service invoice gateway, which this code supports only for
 * NFE.io, and keeps receipt records in step with it. Issuing creates a receipt row through the
 * repository whether the gateway call succeeds or fails. Reissue and fetch change fields of an
 * existing Receipt and leave saving to the caller. Issue and reissue check the configured gateway,
 * while cancel, fetch, PDF and XML check the gateway stored on the receipt. Flow messages are cut
 * to 300 characters on issue and reissue.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.NFSe.NFEio;
using Microsoft.Extensions.Options;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Services.NFSe;

public class NFSeGatewayService {
    private IOptions<InvoiceReceiptConfig> receiptConfig;

    private ExceptionBuilder exceptionBuilder;

    private INFEioService nfeioService;

    private ReceiptRepository receiptRepository;

    private NFEioConverter nfeioConverter;

    private ITimeService timeService;

    public NFSeGatewayService(IOptions<InvoiceReceiptConfig> receiptConfig, ExceptionBuilder exception, INFEioService nfeioService, ReceiptRepository receiptRepository,
            NFEioConverter nfeioConverter, ITimeService timeService) {
        this.receiptConfig = receiptConfig;
        this.exceptionBuilder = exception;
        this.nfeioService = nfeioService;
        this.receiptRepository = receiptRepository;
        this.nfeioConverter = nfeioConverter;
        this.timeService = timeService;
    }

    public async Task<Receipt> IssueAsync(Invoice invoice, BillingInformationModel billingInformation) {
        if (receiptConfig.Value.Gateway != ReceiptGatewayTypes.NFEio) {
            throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED);
        }
        ServiceInvoiceResponse response;
        try {
            response = await nfeioService.IssueServiceInvoiceAsync(invoice, billingInformation);
        }
        catch (Exception ex) {
            // Any failure, not only a client error, is recorded as a Failed receipt with empty
            // gateway keys and the truncated error message, then rethrown, so a failed attempt
            // still leaves a record linked to the invoice.
            await receiptRepository.CreateAsync(ReceiptStatus.Failed, ReceiptTypes.NFSe, ReceiptGatewayTypes.NFEio, string.Empty, string.Empty, string.Empty, invoice.Id, truncateFlowMessage(ex.Message), null, null, null, null, null, true);
            throw;
        }
        // On success the converted status is stored and the pending action is set to
        // WaitingStatus; a missing provider is stored as an empty string.
        return await receiptRepository.CreateAsync(nfeioConverter.Parse(response.Status), ReceiptTypes.NFSe, ReceiptGatewayTypes.NFEio, response.Id, response.Provider?.Id ?? string.Empty, response.CityServiceCode, invoice.Id, truncateFlowMessage(response.FlowMessage),
            response.CnaeCode, null, null, ReceiptPendingActionTypes.WaitingStatus, null, true);
    }

    public async Task ReissueAsync(Receipt receipt, Invoice invoice, BillingInformationModel billingInformation) {
        if (receiptConfig.Value.Gateway != ReceiptGatewayTypes.NFEio) {
            throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED);
        }
        ServiceInvoiceResponse response;
        try {
            response = await nfeioService.IssueServiceInvoiceAsync(invoice, billingInformation);
        }
        catch (NFEioClientException e) {
            // Only client errors touch the receipt here, and only its message; every other field
            // keeps its previous value.
            receipt.FlowMessage = truncateFlowMessage(e.Message);
            throw;
        }
        receipt.ReceiptStatus = nfeioConverter.Parse(response.Status);
        receipt.GatewayReceiptKey = response.Id;
        receipt.GatewayCompanyKey = response.Provider?.Id ?? string.Empty;
        receipt.CityServiceCode = response.CityServiceCode;
        receipt.CityCnae = response.CnaeCode;
        receipt.FlowMessage = truncateFlowMessage(response.FlowMessage);
        receipt.PendingAction = ReceiptPendingActionTypes.WaitingStatus;
        receipt.UpdateDate = timeService.GetDateNow();
    }

    public async Task CancelAsync(Receipt receipt) {
        if (receipt.ReceiptGateway != ReceiptGatewayTypes.NFEio) {
            throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED);
        }
        await nfeioService.CancelServiceInvoiceAsync(receipt.GatewayReceiptKey);
    }

    public async Task FetchAsync(Receipt receipt) {
        // The fetch date is set before the gateway call, so it changes even when the call fails.
        receipt.FetchDate = timeService.GetDateNow();
        var gatewayReceipt = (receipt.ReceiptGateway switch {
            ReceiptGatewayTypes.NFEio => await nfeioService.GetServiceInvoiceAsync(receipt.GatewayReceiptKey), 
            _ => throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED), 
        });
        receipt.IssueDate = gatewayReceipt.IssuedOn;
        receipt.CancelDate = gatewayReceipt.CancelledOn;
        receipt.FlowMessage = gatewayReceipt.FlowMessage;
        receipt.ReceiptStatus = nfeioConverter.Parse(gatewayReceipt.Status);
        // Both the overall status and the detailed flow status are refreshed; flow values the
        // converter does not list become Unknown.
        receipt.FlowStatus = nfeioConverter.Parse(gatewayReceipt.FlowStatus);
    }

    public async Task<Stream> GetPdfAsync(Receipt receipt) {
        return ((receipt.ReceiptGateway != ReceiptGatewayTypes.NFEio) ? throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED) : await nfeioService.GetServiceInvoicePdfAsync(receipt.GatewayReceiptKey));
    }

    public async Task<Stream> GetXmlAsync(Receipt receipt) {
        return ((receipt.ReceiptGateway != ReceiptGatewayTypes.NFEio) ? throw exceptionBuilder.Api(ErrorCodes.SERVICE_INVOICE_INTEGRATION_NOT_IMPLEMENTED) : await nfeioService.GetServiceInvoiceXmlAsync(receipt.GatewayReceiptKey));
    }

    private static string truncateFlowMessage(string message) {
        // A null message stays null; a 450-character message is cut to its first 300 characters.
        if (message == null || message.Length <= 300) {
            return message;
        }
        return message[..300];
    }
}
