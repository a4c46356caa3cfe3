/*
 * Lets a caller list and inspect webhook notifications and file validation events through the
 * BusinessService exposed by the BusinessController base. List actions are guarded only by the
 * RequirePermission attribute. Single-item actions load the entity first and then call
 * RequirePermissionAsync with it, so the list-notifications permission is checked against that
 * resource. Events are mapped to API models by ModelConverter, while a notification's stored
 * response is returned as JSON.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Business;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers {


    /// <summary>
    /// There is no class-level route, so each action declares its full path.
    /// </summary>
    [ApiController]
    public class WebhookLogsController : BusinessController {
        private readonly IAuthorizationService authService;
        private readonly ModelConverter modelConverter;

        public WebhookLogsController(
            BusinessService businessService,
            IAuthorizationService authService,
            ModelConverter modelConverter
        ) : base(businessService) {
            this.authService = authService;
            this.modelConverter = modelConverter;
        }

        [RequirePermission(Permissions.Permission_Webhooks_ListNotifications)]
        [HttpGet("api/webhook-notifications")]
        public async Task<PaginatedSearchResponse<TelreTo.Api.Webhooks.WebhookNotificationSummary>>
            ListWebhookNotifications([FromQuery] PaginatedSearchParams searchParams) {
            return await BusinessService.ListWebhookNotificationsAsync(searchParams);
        }

        [HttpGet("api/webhook-notifications/{id}/response")]
        public async Task<IActionResult> GetWebhookNotificationsResponse([FromRoute] Guid id) {
            // The notification is loaded before authorization because the permission check needs
            // the resource itself.
            var webhookNotification = await BusinessService.GetWebhookNotificationAsync(id);
            await authService.RequirePermissionAsync(User, webhookNotification, Permissions.Permission_Webhooks_ListNotifications);
            var response = await BusinessService.GetWebhookNotificationResponseAsync(webhookNotification);
            // Json serializes whatever the service returns, with no model conversion.
            return Json(response);
        }

        [RequirePermission(Permissions.Permission_Webhooks_ListNotifications)]
        [HttpGet("api/file-validation-events")]
        public async Task<PaginatedSearchResponse<TelreTo.Api.Webhooks.FileValidationEventSummary>>
            List([FromQuery] PaginatedSearchParams searchParams) {
            // File validation events are guarded by the same webhook-notification permission as
            // the notification list.
            return await BusinessService.ListFileValidationEventsAsync(searchParams);
        }

        [HttpGet("api/file-validation-events/{id}")]
        public async Task<TelreTo.Api.Webhooks.FileValidationEventModel> Get(Guid id) {
            // This action has no permission attribute, so access depends entirely on the resource
            // check on the next line.
            var ev = await BusinessService.GetFileValidationEventAsync(id);
            await authService.RequirePermissionAsync(User, ev, Permissions.Permission_Webhooks_ListNotifications);
            return modelConverter.ToModel(ev);
        }
    }
}
