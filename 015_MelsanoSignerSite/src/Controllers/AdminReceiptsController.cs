/*
 * Exposes HTTP endpoints under api/admin/receipts to list receipts, read one receipt with its
 * billing data, reissue, cancel, email it and get a download ticket. Each action first hands the
 * receipt config's Enabled flag to ExceptionBuilder.Assert with ReceiptsNotEnabled, then
 * delegates: the paginated list goes straight to ReceiptRepository, each per-receipt operation
 * goes to ReceiptService, and ModelConverter turns the returned entities into API models. Access
 * is gated for the whole class by the AdminReceipts permission attribute.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/admin/receipts")]
    [RequirePermission(Permissions.AdminReceipts, onRoot: true)]
    public class AdminReceiptsController : BusinessController
    {
        private readonly ReceiptRepository receiptRepository;
        private readonly ReceiptService receiptService;
        private readonly ModelConverter modelConverter;
        private IOptions<InvoiceReceiptConfig> receiptConfig;
        private ExceptionBuilder exception;

        public AdminReceiptsController(
            BusinessService businessService,
            ReceiptRepository receiptRepository,
            ReceiptService receiptService,
            ModelConverter modelConverter,
            IOptions<InvoiceReceiptConfig> receiptConfig,
            ExceptionBuilder exception) : base(businessService)
        {
            this.receiptRepository = receiptRepository;
            this.receiptService = receiptService;
            this.modelConverter = modelConverter;
            this.receiptConfig = receiptConfig;
            this.exception = exception;
        }

        [HttpGet]
        public async Task<PaginatedSearchResponse<ReceiptSummaryModel>> ListAsync([FromQuery] ReceiptsSearchRequest request)
        {
            // The Enabled check comes before any repository or service call here and in every
            // other action, and Value is read from the injected options on each call rather than
            // copied into a field.
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            var items = await receiptRepository.SelectPaginatedAsync(request);
            // Only Items are converted, one ToSummaryModel call each; TotalCount is passed on
            // unchanged from the repository result.
            return new PaginatedSearchResponse<ReceiptSummaryModel>(items.Items.Select(modelConverter.ToSummaryModel), items.TotalCount);
        }

        /// <summary>
        /// The guid route constraint keeps a segment that is not a GUID from matching this route,
        /// so such requests never reach the action.
        /// </summary>
        [HttpPost("{receiptId:guid}/reissue")]
        public async Task<ReceiptModel> ReissueAsync(Guid receiptId)
        {
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            var receipt = await receiptService.ReissueAsync(receiptId);

            return modelConverter.ToModel(receipt);
        }

        [HttpGet("{receiptId:guid}")]
        public async Task<ReceiptDetailsModel> GetAsync(Guid receiptId)
        {
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            // Get receipt and billing
            var (receipt, billingInformation, misconfiguredMandatoryFields) = await receiptService.GetDetailsAsync(receiptId);

            // The misconfigured mandatory fields from the service's tuple go to the details model
            // with the receipt and billing data; nothing here checks them.
            return modelConverter.ToDetailsModel(receipt, billingInformation, misconfiguredMandatoryFields);
        }

        [HttpPost("{receiptId:guid}/cancel")]
        public async Task CancelAsync(Guid receiptId)
        {
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            await receiptService.CancelAsync(receiptId);
        }

        [HttpPost("{receiptId:guid}/send-email")]
        public async Task SendEmailAsync(Guid receiptId, SendReceiptEmailRequest request)
        {
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            // The null-conditional turns a null request into null recipients for the service
            // instead of an exception here.
            await receiptService.SendEmailAsync(receiptId, request?.Recipients);
        }

        [HttpGet("{receiptId:guid}/ticket")]
        public async Task<TicketModel> GetDownloadTicketAsync(Guid receiptId, [FromQuery] ReceiptMimeTypes type)
        {
            exception.Assert(receiptConfig.Value.Enabled, ErrorCodes.ReceiptsNotEnabled);

            return new()
            {
                Location = await receiptService.GenerateDownloadTicketByReceiptIdAsync(receiptId, type)
            };
        }
    }
}
