/*
 * Serves the admin receipt endpoints under api/admin/receipts: listing, viewing, reissuing,
 * cancelling, emailing and getting a download ticket. Every action first asserts the
 * InvoiceReceiptConfig Enabled flag through ExceptionBuilder, and only then touches
 * ReceiptRepository or ReceiptService. Listing reads pages straight from the repository. The other
 * actions delegate to ReceiptService and, where they return a body, shape the result with
 * ModelConverter.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Receipts;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/admin/receipts")]
    [RequirePermission(Permissions.AdminReceiptManagement, true)]
    public class AdminReceiptsController : BusinessController
    {
        /// <summary>
        /// The constructor sets these once from dependency injection and every action reads them.
        /// The options wrapper is kept rather than its Value, so each action reads Value when it
        /// runs.
        /// </summary>
        private ReceiptRepository _ReceiptRepository { get; set; }
        private ReceiptService _ReceiptService { get; set; }
        private ModelConverter _ModelConverter { get; set; }
        private IOptions<InvoiceReceiptConfig> _ReceiptConfig { get; set; }
        private ExceptionBuilder _Exception { get; set; }

        public AdminReceiptsController(
            BusinessService businessService,
            ReceiptRepository receiptRepository,
            ReceiptService receiptService,
            ModelConverter modelConverter,
            IOptions<InvoiceReceiptConfig> receiptConfig,
            ExceptionBuilder exception) : base(businessService)
        {
            _ReceiptRepository = receiptRepository;
            _ReceiptService = receiptService;
            _ModelConverter = modelConverter;
            _ReceiptConfig = receiptConfig;
            _Exception = exception;
        }

        /// <summary>
        /// Busca paginada dos recibos das transações ativas do fluxo de pagamento.
        /// </summary>
        [HttpGet]
        public async Task<PaginatedSearchResponse<ReceiptSummaryModel>> ListAsync([FromQuery] ReceiptsSearchRequest request)
        {
            // The check runs before the repository call, so no query is made when receipts are
            // off. The same assertion opens every action in this controller.
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            var items = await _ReceiptRepository.SelectPaginatedAsync(request);

            // The page items are projected through ToSummaryModel with a deferred LINQ Select, so
            // the converter runs when the sequence is enumerated. TotalCount is passed through
            // unchanged so the client can page over the whole result set, not just this page.
            return new PaginatedSearchResponse<ReceiptSummaryModel>(items.Items.Select(_ModelConverter.ToSummaryModel), items.TotalCount);
        }

        /// <summary>
        /// Reemite imediatamente o recibo de um Pagamento já pago.
        /// </summary>
        /// <param name="receiptId">Id do Recibo.</param>
        [HttpPost("{receiptId:guid}/reissue")]
        public async Task<ReceiptModel> ReissueAsync(Guid receiptId)
        {
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            var receipt = await _ReceiptService.ReissueAsync(receiptId);

            return _ModelConverter.ToModel(receipt);
        }

        /// <summary>
        /// Busca detalhada de um recibo por Id.
        /// </summary>
        [HttpGet("{receiptId:guid}")]
        public async Task<ReceiptDetailsModel> GetAsync(Guid receiptId)
        {
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            // The service returns the receipt, its billing data and a warnings collection as one
            // tuple. All three are handed together to ToDetailsModel.
            var (receipt, billing, warnings) = await _ReceiptService.GetDetailsAsync(receiptId);

            return _ModelConverter.ToDetailsModel(receipt, billing, warnings);
        }

        /// <summary>
        /// Realiza o cancelamento de um recibo e envia e-mail de notificação aos clientes.
        /// </summary>
        /// <param name="receiptId">Id do Recibo.</param>
        [HttpPost("{receiptId:guid}/cancel")]
        public async Task CancelAsync(Guid receiptId)
        {
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            await _ReceiptService.CancelAsync(receiptId);
        }

        /// <summary>
        /// Envia o e-mail de notificação do recibo informado.
        /// </summary>
        /// <param name="receiptId">Id do Recibo.</param>
        /// <param name="request">Parâmetros do envio do recibo por e-mail.</param>
        [HttpPost("{receiptId:guid}/send-email")]
        public async Task SendEmailAsync(Guid receiptId, SendReceiptEmailRequest request)
        {
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            // The null-conditional means a missing request body passes null recipients instead of
            // throwing here. How null is treated is left to ReceiptService.SendEmailAsync.
            await _ReceiptService.SendEmailAsync(receiptId, request?.Recipients);
        }

        /// <summary>
        /// Returns a ticket whose Location is the value ReceiptService produces for this receipt
        /// and for the MIME type chosen in the query string. The same feature check as the other
        /// actions runs first.
        /// </summary>
        [HttpGet("{receiptId:guid}/ticket")]
        public async Task<TicketModel> GetDownloadTicketAsync(Guid receiptId, [FromQuery] ReceiptMimeTypes type)
        {
            _Exception.Assert(_ReceiptConfig.Value.Enabled, ErrorCodes.ReceiptsFeatureNotEnabled);

            return new TicketModel
            {
                Location = await _ReceiptService.GenerateDownloadTicketByReceiptIdAsync(receiptId, type)
            };
        }
    }
}
