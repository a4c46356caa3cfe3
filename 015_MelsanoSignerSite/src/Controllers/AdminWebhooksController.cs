using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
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
    /// <summary>
    /// Webhook routes require the EditWebhooks permission. Unlike the receipt routes, no feature
    /// flag is checked here.
    /// </summary>
    [ApiController]
    [Route("api/admin/webhooks")]
    [RequirePermission(Permissions.EditWebhooks, onRoot: true)]
    public class AdminWebhooksController : BusinessController
    {
        private readonly WebhookDeliveryRepository webhookDeliveryRepository;
        private readonly WebhookService webhookService;
        private ExceptionBuilder exception;
        private ModelConverter mc;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;

        // Hard ceiling applied regardless of config: 90 days.
        // The actual max is min(90, cleanup retention) so we never query deliveries
        // that would already be purged by the cleanup job.
        private const int MaxFailureSummaryDays = 90;
        /// <summary>
        /// This caps how many summaries the repository returns, whatever the length of the window.
        /// </summary>
        private const int FailureSummaryLimit = 100;

        public AdminWebhooksController(
            BusinessService businessService,
            WebhookDeliveryRepository webhookDeliveryRepository,
            WebhookService webhookService,
            ExceptionBuilder exception,
            ModelConverter mc,
            IOptions<AppGeneralConfig> appGeneralConfig) : base(businessService)
        {
            this.webhookDeliveryRepository = webhookDeliveryRepository;
            this.webhookService = webhookService;
            this.exception = exception;
            this.mc = mc;
            this.appGeneralConfig = appGeneralConfig;
        }

        /// <summary>
        /// Lists webhook deliveries with pagination.
        /// </summary>
        [HttpGet("deliveries")]
        public async Task<PaginatedSearchResponse<WebhookDeliveryModel>> ListDeliveries([FromQuery] WebhookDeliveryListParameters searchParams)
        {
            var deliveries = await webhookDeliveryRepository.SelectPaginatedAsync(searchParams);

            var models = deliveries.Items.Select(d => mc.ToModel(d)).ToList();
            return new PaginatedSearchResponse<WebhookDeliveryModel>(models, deliveries.TotalCount);
        }

        /// <summary>
        /// Gets a webhook delivery by its ID, including full request and response content.
        /// </summary>
        [HttpGet("deliveries/{deliveryId:guid}")]
        public async Task<WebhookDeliveryDetailsModel> GetDelivery(Guid deliveryId)
        {
            // An unknown id yields NotFound404 before any content is loaded or any resend is
            // attempted.
            var delivery = await webhookDeliveryRepository.SelectByIdAsync(deliveryId) ?? throw exception.Api(ErrorCodes.NotFound404);

            // Load content
            await webhookDeliveryRepository.LoadContentAsync(delivery);

            // The details model includes the request and response content, so the content must be
            // loaded before mapping.
            return mc.ToDetailsModel(delivery);
        }

        /// <summary>
        /// Resends a webhook delivery.
        /// </summary>
        [HttpPost("deliveries/{deliveryId:guid}/resend")]
        public async Task<WebhookDeliveryDetailsModel> Resend(Guid deliveryId, CancellationToken ct)
        {
            var delivery = await webhookDeliveryRepository.SelectByIdAsync(deliveryId) ?? throw exception.Api(ErrorCodes.NotFound404);

            // The request's token is passed on, so an aborted request can cancel the resend.
            var result = await webhookService.ResendAsync(delivery, ct);

            return mc.ToDetailsModel(result);
        }

        /// <summary>
        /// Summarizes failed webhook deliveries within the given time window.
        /// </summary>
        /// <param name="days">Time window to scan, in days. Max is limited by the cleanup retention config (default: 90).</param>
        [HttpGet("failures")]
        public async Task<List<WebhookFailureSummaryModel>> ListFailures([FromQuery] int days = 7)
        {
            // A retention of zero or less is treated as no retention limit, which leaves the
            // 90-day ceiling in force.
            var configuredRetention = appGeneralConfig.Value.WebhookDeliveryRetentionDays;

            // Cap at the minimum of the hard ceiling and the retention period,
            // so we never query deliveries that cleanup would already have purged.
            var maxDays = configuredRetention > 0
                ? Math.Min(configuredRetention, MaxFailureSummaryDays)
                : MaxFailureSummaryDays;

            // maxDays is always at least 1, so Clamp's min <= max holds. Examples: days=7 with
            // retention 30 gives 7; days=365 with retention 30 gives 30; days=0 or negative gives
            // 1; retention 0 with days=200 gives 90.
            var effectiveDays = Math.Clamp(days, 1, maxDays);

            // The window is computed in UTC, so it does not depend on the server's time zone.
            var since = DateTime.UtcNow.AddDays(-effectiveDays);
            var summaries = await webhookDeliveryRepository.SelectFailureSummaryAsync(since, FailureSummaryLimit);

            return summaries;
        }
    }
}
