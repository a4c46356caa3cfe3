/*
 * Issues, reissues, cancels, refreshes and downloads NFSE receipts through the NFEio service, and
 * stores issue results through ReceiptRepository. Issue and reissue pick the gateway from
 * InvoiceReceiptConfig. Cancel, fetch, PDF and XML use the gateway already saved on the Receipt.
 * Any other gateway value ends in an Api exception with INVALID_RECEIPT_SERVICE_PROVIDER. Gateway
 * status codes become receipt states through NFEioConverter, and flow messages are cut to 300
 * characters on issue and reissue.
 */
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
using System;
using System.IO;
using System.Threading.Tasks;


namespace Melsano.Signer.Site.Services.NFSe
{
    // NFeio wrapper (implements general functioning)
    public class NFSeGatewayService
    {
        /// <summary>
        /// Cap on stored flow message length, applied by truncateFlowMessage: a 450-character
        /// message keeps its first 300 characters.
        /// </summary>
        const int maxFlowMessageLength = 300;

        /// <summary>
        /// Supplies the Gateway that routes IssueAsync and ReissueAsync.
        /// </summary>
        readonly IOptions<InvoiceReceiptConfig> receiptConfig;
        readonly ExceptionBuilder exception;

        readonly NFEio.INFEioService nfeioService;
        readonly ReceiptRepository receiptRepository;
        readonly NFEioConverter nfeioConverter;
        readonly ITimeService timeService;

        public NFSeGatewayService(IOptions<InvoiceReceiptConfig> receiptConfig,
                                  ExceptionBuilder exception,
                                  NFEio.INFEioService nfeioService,
                                  ReceiptRepository receiptRepository,
                                  NFEioConverter nfeioConverter,
                                  ITimeService timeService)
        {
            this.receiptConfig = receiptConfig;
            this.exception = exception;
            this.nfeioService = nfeioService;
            this.receiptRepository = receiptRepository;
            this.nfeioConverter = nfeioConverter;
            this.timeService = timeService;
        }

        /// <summary>
        /// Creates a new receipt row for the invoice. On success it stores the parsed status, the
        /// gateway receipt id, the provider id (empty when Provider is null), the city service
        /// code, the CNAE code and pending action NONE, and returns the stored receipt.
        /// </summary>
        public async Task<Receipt> IssueAsync(Invoice invoice, BillingInformationModel billingInformation)
        {
            var gateway = receiptConfig.Value.Gateway;

            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                ServiceInvoiceResponse response;

                try
                {
                    response = await nfeioService.IssueServiceInvoiceAsync(invoice, billingInformation);
                }
                catch (Exception ex)
                {
                    // Any failure of the gateway call still leaves a record: an INACTIVE NFSE
                    // receipt with empty keys, linked to the invoice and holding the truncated
                    // exception message. The exception is then rethrown so the caller still sees
                    // the failure.
                    await receiptRepository.CreateAsync(ReceiptStatus.INACTIVE, ReceiptTypes.NFSE, ReceiptGatewayTypes.MELSANO_NFE_IO, string.Empty, string.Empty, string.Empty, invoice.Id, truncateFlowMessage(ex.Message), null, null, null, null, null, true);

                    throw;
                }

                var receiptStatus = nfeioConverter.Parse(response.Status);
                var createdReceipt = await receiptRepository.CreateAsync(receiptStatus, ReceiptTypes.NFSE, ReceiptGatewayTypes.MELSANO_NFE_IO, response.Id, response.Provider?.Id ?? string.Empty, response.CityServiceCode, invoice.Id, truncateFlowMessage(response.FlowMessage), response.CnaeCode, null, null, ReceiptPendingActionTypes.NONE, null, true);

                return createdReceipt;
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        /// <summary>
        /// Issues the invoice again and writes the outcome onto the given Receipt instead of
        /// creating a row. Nothing here saves it, so the changes stay on the passed entity.
        /// </summary>
        public async Task ReissueAsync(Receipt receipt, Invoice invoice, BillingInformationModel billingInformation)
        {
            var gateway = receiptConfig.Value.Gateway;

            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                ServiceInvoiceResponse response;

                try
                {
                    response = await nfeioService.IssueServiceInvoiceAsync(invoice, billingInformation);
                }
                catch (NFEioClientException ex)
                {
                    receipt.FlowMessage = truncateFlowMessage(ex.Message);

                    throw;
                }

                receipt.ReceiptStatus = nfeioConverter.Parse(response.Status);
                receipt.GatewayReceiptKey = response.Id;
                receipt.GatewayCompanyKey = response.Provider?.Id ?? string.Empty;
                receipt.CityServiceCode = response.CityServiceCode;
                receipt.CityCnae = response.CnaeCode;
                receipt.FlowMessage = truncateFlowMessage(response.FlowMessage);
                receipt.PendingAction = ReceiptPendingActionTypes.NONE;
                // UpdateDate is stamped only after a successful reissue.
                receipt.UpdateDate = timeService.GetDateNow();
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        /// <summary>
        /// Routes by the gateway saved on the receipt, not the configured one, and cancels by its
        /// GatewayReceiptKey.
        /// </summary>
        public async Task CancelAsync(Receipt receipt)
        {
            var gateway = receipt.ReceiptGateway;

            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                await nfeioService.CancelServiceInvoiceAsync(receipt.GatewayReceiptKey);
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        public async Task FetchAsync(Receipt receipt)
        {
            // FetchDate is stamped before the gateway check, so it changes even when the call then
            // throws for an unknown gateway or a failed lookup.
            receipt.FetchDate = timeService.GetDateNow();
            ServiceInvoiceResponse nfeio;

            var gateway = receipt.ReceiptGateway;

            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                nfeio = await nfeioService.GetServiceInvoiceAsync(receipt.GatewayReceiptKey);

                receipt.IssueDate = nfeio.IssuedOn;
                receipt.CancelDate = nfeio.CancelledOn;
                receipt.FlowMessage = nfeio.FlowMessage;
                // Receipt status and flow status are each mapped through NFEioConverter.Parse from
                // their own response fields.
                receipt.ReceiptStatus = nfeioConverter.Parse(nfeio.Status);
                receipt.FlowStatus = nfeioConverter.Parse(nfeio.FlowStatus);
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        /// <summary>
        /// Returns the NFEio stream as received; this method never disposes it.
        /// </summary>
        public async Task<Stream> GetPdfAsync(Receipt receipt)
        {
            var gateway = receipt.ReceiptGateway;
            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                return await nfeioService.GetServiceInvoicePdfAsync(receipt.GatewayReceiptKey);
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        public async Task<Stream> GetXmlAsync(Receipt receipt)
        {
            var gateway = receipt.ReceiptGateway;
            if (gateway == ReceiptGatewayTypes.MELSANO_NFE_IO)
            {
                return await nfeioService.GetServiceInvoiceXmlAsync(receipt.GatewayReceiptKey);
            }
            else
            {
                throw exception.Api(ErrorCodes.INVALID_RECEIPT_SERVICE_PROVIDER);
            }
        }

        /// <summary>
        /// Null stays null because null?.Length &gt; 300 is false. Strings of 300 characters or
        /// fewer return unchanged, and longer ones are sliced to exactly 300.
        /// </summary>
        static string? truncateFlowMessage(string? message)
        {
            return message?.Length > maxFlowMessageLength ? message[..maxFlowMessageLength] : message;
        }
    }
}
