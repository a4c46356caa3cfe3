/*
 * Manages receipts for invoices: issuing, reissuing, cancelling, refreshing from the gateway,
 * e-mailing and serving their PDF and XML files. NFSe is the only receipt type handled, and any
 * other type ends in ReceiptIssueTypeInvalid. Reissue and cancel first save a PendingAction on the
 * receipt, then call the NFSe gateway. On failure they clear the action (cancel also restores
 * UpdateDate), save again and raise an API error. FetchAsync later pulls the gateway's state,
 * copies the files of a newly issued receipt into blob storage under fresh ids, records issue or
 * cancel events and clears the pending action. Download tickets and file reads then point at those
 * stored ids.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Services.NFSe;

using Invoice = Melsano.Signer.Site.Entities.Invoice;

namespace Melsano.Signer.Site.Business
{

    public class ReceiptService
    {

        private ReceiptRepository receiptRepository;
        private ExceptionBuilder exception;
        private IOptions<InvoiceReceiptConfig> receiptConfig;
        private NFSeGatewayService nfseService;
        private IAccessTicketProvider accessTicketProvider;
        private SubscriptionService subscriptionService;
        private BlobStorage blobStorage;
        private ILogger<ReceiptService> logger;
        private BusinessService business;
        /// <summary>
        /// Changes made to receipts are persisted through this context. Receipts loaded by the
        /// repositories must therefore be tracked by it for SaveChangesAsync to store them.
        /// </summary>
        private AppDbContext dbContext;
        private InvoiceRepository invoiceRepository;
        private ITimeService timeService;
        private NotificationService notificationService;

        public ReceiptService(ReceiptRepository receiptRepository, ExceptionBuilder exception, IOptions<InvoiceReceiptConfig> receiptConfig,
            NFSeGatewayService nfseService, IAccessTicketProvider accessTicketProvider, SubscriptionService subscriptionService,
            BlobStorage blobStorage, ILogger<ReceiptService> logger, BusinessService business, AppDbContext dbContext,
            InvoiceRepository invoiceRepository, ITimeService timeService, NotificationService notificationService)
        {
            this.receiptRepository = receiptRepository;
            this.exception = exception;
            this.receiptConfig = receiptConfig;
            this.nfseService = nfseService;
            this.accessTicketProvider = accessTicketProvider;
            this.subscriptionService = subscriptionService;
            this.blobStorage = blobStorage;
            this.logger = logger;
            this.business = business;
            this.dbContext = dbContext;
            this.invoiceRepository = invoiceRepository;
            this.timeService = timeService;
            this.notificationService = notificationService;
        }

        /// <summary>
        /// Billing information is required first, and its absence fails with
        /// BillingInformationNotSet. The receipt type comes from configuration, not from the
        /// invoice. The method does not check Enabled and saves nothing itself. Any gateway
        /// exception is logged as a warning and replaced by ReceiptIssueRequestFailed.
        /// </summary>
        public async Task<Receipt> IssueAsync(Invoice invoice)
        {
            BillingInformationModel billingInformation = await this.subscriptionService.GetBillingInformationAsync(invoice.Subscription) ?? throw exception.Api(ErrorCodes.BillingInformationNotSet);
            ReceiptTypes receiptType = this.receiptConfig.Value.ReceiptType;

            switch (receiptType)
            {
                case ReceiptTypes.NFSe:
                    {
                        try
                        {
                            return await this.nfseService.IssueAsync(invoice, billingInformation);
                        }
                        catch (Exception ex)
                        {
                            this.logger.LogWarning(ex, "Error issuing NFSe for invoice {InvoiceId}", invoice.Id);
                            throw exception.Api(ErrorCodes.ReceiptIssueRequestFailed);
                        }
                    }
                default:                   
                    throw exception.Api(ErrorCodes.ReceiptIssueTypeInvalid);
            }
        }

        /// <summary>
        /// Builds the API path for the receipt file and asks the access ticket provider for a
        /// download link to it. Example: invoiceId 12 with Pdf gives
        /// "/api/invoices/12/receipts/{receiptId}/pdf". A null receiptId fails with ReceiptNotFound
        /// before the path is built.
        /// </summary>
        public string GenerateDownloadTicket(int invoiceId, ReceiptMimeTypes type, Guid? receiptId)
        {
            exception.Assert(receiptId != null, ErrorCodes.ReceiptNotFound);
            string receiptUrlTemplate = $"/api/invoices/{invoiceId}/receipts/{receiptId}/";
            string url
                = type switch
                {
                    ReceiptMimeTypes.Pdf => receiptUrlTemplate + "pdf",
                    ReceiptMimeTypes.Xml => receiptUrlTemplate + "xml",
                    _ => throw exception.Api(ErrorCodes.ReceiptMimeTypeNotSupported, type),
                };

            return this.accessTicketProvider.GetDownloadLink(url);
        }

        /// <summary>
        /// Produces a ticket only when the receipt already has a stored file of the requested type,
        /// otherwise fails with ReceiptIsNotIssued. The invoice id is taken from the receipt
        /// itself.
        /// </summary>
        public async Task<string> GenerateDownloadTicketByReceiptIdAsync(Guid receiptId, ReceiptMimeTypes type)
        {
            Entities.Receipt receipt = await this.receiptRepository.SelectByIdAsync(receiptId);
            bool hasFile = type switch
            {
                ReceiptMimeTypes.Pdf => !string.IsNullOrEmpty(receipt.PdfStorageId),
                ReceiptMimeTypes.Xml => !string.IsNullOrEmpty(receipt.XmlStorageId),
                _ => throw exception.Api(ErrorCodes.ReceiptMimeTypeNotSupported, type),
            };

            exception.Assert(hasFile, ErrorCodes.ReceiptIsNotIssued);
            return GenerateDownloadTicket(receipt.InvoiceId, type, receiptId);
        }

        /// <summary>
        /// Preconditions are checked in order: receipts enabled, subscription not deleted, status
        /// Error, and no pending action. PendingAction is set to Issue and saved before the gateway
        /// call, so a concurrent reissue or cancel is refused by its own pending-action check. On
        /// success the action stays Issue until FetchAsync clears it.
        /// </summary>
        public async Task<Receipt> ReissueAsync(Guid receiptId)
        {
            exception.Assert(this.receiptConfig.Value.Enabled, ErrorCodes.ReceiptNotEnabled);

            Receipt receipt = await this.receiptRepository.SelectByIdAsync(receiptId);

            exception.Assert(!receipt.Invoice.Subscription.IsDeleted, ErrorCodes.ReceiptDisassociatedFromSubscription);

            exception.Assert(receipt.ReceiptStatus == ReceiptStatus.Error, ErrorCodes.ReceiptNotEligibleForReissue);

            exception.Assert(receipt.PendingAction == null, ErrorCodes.ReceiptHasPendingAction);

            Invoice invoice = await this.invoiceRepository.SelectWithReceiptsByIdAsync(receipt.InvoiceId);
            BillingInformationModel billingInformation = await this.subscriptionService.GetBillingInformationAsync(invoice.Subscription) ?? throw exception.Api(ErrorCodes.BillingInformationNotSet);
            receipt.PendingAction = ReceiptPendingActionTypes.Issue;
            await this.dbContext.SaveChangesAsync();
            try
            {
                await this.nfseService.ReissueAsync(receipt, invoice, billingInformation);
                // Persists whatever the gateway call changed on the receipt.
                await this.dbContext.SaveChangesAsync();
                return receipt;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error reissuing NFSe for receipt {ReceiptId}", receiptId);
                // Rolls the pending action back so the receipt can be reissued again after a
                // failed request.
                receipt.PendingAction = null;
                await this.dbContext.SaveChangesAsync();
                throw exception.Api(ErrorCodes.ReceiptIssueRequestFailed);
            }
        }

        public async Task CancelAsync(Guid receiptId)
        {
            exception.Assert(this.receiptConfig.Value.Enabled, ErrorCodes.ReceiptNotEnabled);

            Receipt receipt = await this.receiptRepository.SelectByIdAsync(receiptId);
            // Eligibility checks and the gateway call happen in cancelReceiptAsync.
            await cancelReceiptAsync(receipt);
        }
        public async Task SendEmailAsync(Guid receiptId, List<string>? recipients = null)
        {
            exception.Assert(this.receiptConfig.Value.Enabled, ErrorCodes.ReceiptNotEnabled);
            Receipt receipt = await this.receiptRepository.SelectByIdAsync(receiptId);

            exception.Assert(!receipt.Invoice.Subscription.IsDeleted, ErrorCodes.ReceiptDisassociatedFromSubscription);
            exception.Assert(receipt.ReceiptStatus == ReceiptStatus.Issued, ErrorCodes.ReceiptIsNotIssued);

            // An empty recipient list is passed as null, the same as omitting recipients.
            await this.notificationService.NotifyReceiptIssuedAsync(receipt, (recipients?.Count > 0 ? recipients : null));
        }

        /// <summary>
        /// Unlike the other operations this does not check Enabled or the subscription, and the
        /// billing information is returned even when null.
        /// </summary>
        public async Task<(Receipt Receipt, BillingInformationModel BillingInformation, List<string> NotifiedEmails)> GetDetailsAsync(Guid receiptId)
        {
            Receipt receipt = await this.receiptRepository.SelectByIdAsync(receiptId);

            BillingInformationModel billingInfo = await subscriptionService.GetBillingInformationAsync(receipt.Invoice.Subscription);

            var notifiedEmails = await this.notificationService.GetReceiptNotifiedEmailsAsync(receipt);
            
            return (receipt, billingInfo, notifiedEmails);
        }

        public async Task CancelByInvoiceIdAsync(int invoiceId)
        {
            exception.Assert(this.receiptConfig.Value.Enabled, ErrorCodes.ReceiptNotEnabled);

            // Targets the issued receipt of the invoice rather than one chosen by id, then applies
            // the same cancellation rules.
            Receipt receipt = await this.receiptRepository.SelectIssuedReceiptByInvoiceIdAsync(invoiceId);
            await cancelReceiptAsync(receipt);
        }

        /// <summary>
        /// Only an Issued receipt with no pending action can be cancelled. The type is read from
        /// the receipt, not from configuration. PendingAction Cancel and a new UpdateDate are saved
        /// before the gateway call. On failure both are restored to their previous values and
        /// saved. On success the action stays Cancel for FetchAsync to resolve.
        /// </summary>
        private async Task cancelReceiptAsync(Entities.Receipt receipt)
        {
            exception.Assert(receipt.ReceiptStatus == ReceiptStatus.Issued, ErrorCodes.ReceiptNotEligibleForCancellation);
            exception.Assert(receipt.PendingAction == null, ErrorCodes.ReceiptHasPendingAction);

            ReceiptTypes receiptType = receipt.Type;

            switch (receiptType)
            {
                case ReceiptTypes.NFSe:
                    {
                        DateTimeOffset originalUpdateDate = receipt.UpdateDate;
                        receipt.PendingAction = ReceiptPendingActionTypes.Cancel;
                        receipt.UpdateDate = this.timeService.GetDateNow();
                        await this.dbContext.SaveChangesAsync();
                        try
                        {
                            await this.nfseService.CancelAsync(receipt);
                        }
                        catch (Exception ex)
                        {
                            this.logger.LogError(ex, "Fail cancelling NFSe for receipt {ReceiptId}", receipt.Id);
                            receipt.PendingAction = null;
                            receipt.UpdateDate = originalUpdateDate;
                            await this.dbContext.SaveChangesAsync();
                            throw exception.Api(ErrorCodes.ReceiptCancelRequestFailed);
                        }
                        break;
                    }
                default:
                    throw exception.Api(ErrorCodes.ReceiptIssueTypeInvalid);
            }
        }

        /// <summary>
        /// The gateway refresh runs first, because the branches below depend on the status it
        /// writes. A pending Issue whose status is not yet Issued, or a pending Cancel whose status
        /// is not Cancelled, records no event. The single save at the end commits the refreshed
        /// status, any new storage ids and the cleared action together.
        /// </summary>
        public async Task FetchAsync(Receipt receipt)
        {
            await this.nfseService.FetchAsync(receipt);

            switch (receipt.PendingAction)
            {
                case ReceiptPendingActionTypes.Issue when receipt.ReceiptStatus == ReceiptStatus.Issued:

                    await this.fetchReceiptFilesAsync(receipt);
                    business.AddEntityEvent(EventTypes.ReceiptIssued, EntityTypes.Receipt, receipt.Id, receipt.Invoice.SubscriptionSpecifier);
                    break;
                case ReceiptPendingActionTypes.Cancel:
                    {
                        if (receipt.ReceiptStatus == ReceiptStatus.Cancelled)
                        {
                            business.AddEntityEvent(EventTypes.ReceiptCancelled, EntityTypes.Receipt, receipt.Id, receipt.Invoice.SubscriptionSpecifier);
                        }
                        break;
                    }
            }

            // Keep pending action when issue is waiting for SEFIN authorization
            if (receipt.FlowStatus != FlowReceiptStatus.AwaitingAuthorizationFromSefin)
            {
                receipt.PendingAction = null;
            }

            await this.dbContext.SaveChangesAsync();
        }

        private async Task fetchReceiptFilesAsync(Receipt receipt)
        {
            // Guards against copying files for a receipt the gateway has not issued.
            exception.Assert(receipt.ReceiptStatus == ReceiptStatus.Issued, ErrorCodes.ReceiptIsNotIssued);

            ReceiptTypes receiptType = receipt.Type;

            switch (receiptType)
            {
                case ReceiptTypes.NFSe:
                    {
                        await using Stream pdfStream = await this.nfseService.GetPdfAsync(receipt);
                        await using Stream xmlStream = await this.nfseService.GetXmlAsync(receipt);

                        // Each upload gets a new storage id, replacing any previous ids on the
                        // receipt. Both gateway streams are disposed when this block ends.
                        receipt.PdfStorageId = await this.sendFileStreamToBlobStorageAsync(pdfStream);
                        receipt.XmlStorageId = await this.sendFileStreamToBlobStorageAsync(xmlStream);
                        return;
                    }
                default:
                    throw exception.Api(ErrorCodes.ReceiptIssueTypeInvalid);
            }
        }

        public async Task<(Stream stream, string fileName, string mimeType)> GetReceiptFileAsync(int invoiceId, ReceiptMimeTypes type, Guid? receiptId)
        {
            // An explicit receipt id wins. Otherwise the invoice's most recent receipt is used,
            // and no match fails with ReceiptNotFound.
            Entities.Receipt receipt = (receiptId != null ? await this.receiptRepository.SelectByIdAsync(receiptId.Value) : await this.receiptRepository.SelectMostRecentByInvoiceIdAsync(invoiceId))
                ?? throw exception.Api(ErrorCodes.ReceiptNotFound);

            (string fileName, string storageId, string mimeType) = type switch
            {
                ReceiptMimeTypes.Pdf => ($"NFSe_{receipt.Invoice.Month}_{receipt.Invoice.Year}.pdf", receipt.PdfStorageId, "application/pdf"),
                ReceiptMimeTypes.Xml => ($"NFSe_{receipt.Invoice.Month}_{receipt.Invoice.Year}.xml", receipt.XmlStorageId, MimeTypes.Xml[0]),
                _ => throw exception.Api(ErrorCodes.ReceiptMimeTypeNotSupported, type)
            };

            // An empty storage id means the requested file was never fetched, so the receipt
            // counts as not issued.
            this.exception.Assert(!string.IsNullOrEmpty(storageId), ErrorCodes.ReceiptIsNotIssued);
            // The opened stream is returned without being disposed here, so the caller must
            // dispose it.
            Stream stream = await this.blobStorage.OpenReadAsync(BlobStorageFolders.Receipts, storageId);
            return (stream, fileName, mimeType);
        }

        private async Task<string> sendFileStreamToBlobStorageAsync(Stream stream)
        {
            // A new GUID is used on every call, so each upload creates a new blob rather than
            // overwriting an earlier one.
            string storageId = Guid.NewGuid().ToString();
            await this.blobStorage.PutAsync(BlobStorageFolders.Receipts, storageId, stream);
            return storageId;
        }
    }
}
