/*
 * Reads and replaces the webhook settings of the subscription tied to the current request. Both
 * actions require MANAGE_WEBHOOK_SETTINGS and return the settings converted to the API model.
 */
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

[ApiController]
[Route("api/settings")]
public class SettingsController : BusinessController
{
    readonly ModelConverter mc;
    readonly EntitiesRepository entitiesRepository;
    readonly IAuthorizationService authService;

    public SettingsController(
        BusinessService businessService,
        ModelConverter mc,
        EntitiesRepository entitiesRepository,
        IAuthorizationService authService
    ) : base(businessService)
    {
        this.mc = mc;
        this.entitiesRepository = entitiesRepository;
        this.authService = authService;
    }

    [RequirePermission(Api.Permissions.MANAGE_WEBHOOK_SETTINGS, false)]
    [HttpGet("webhook-settings")]
    public async Task<WebhookSettingsModel> GetWebhookSettings()
    {
        // The subscription is resolved from the request by the business service, so the action
        // takes no id.
        Subscription scope = await BusinessService.GetRequestSubscriptionAsync();
        return mc.ToModel(scope.WebhookSettings);
    }

    [RequirePermission(Api.Permissions.MANAGE_WEBHOOK_SETTINGS, false)]
    [HttpPut("webhook-settings")]
    public async Task<WebhookSettingsModel> UpdateWebhookSettings(WebhookSettingsModel request)
    {
        // The response is built from the settings the business service returns after the update,
        // not from the incoming request.
        var updatedSettings = await BusinessService.UpdateWebhookSettingsAsync(request);
        return mc.ToModel(updatedSettings);
    }
}
