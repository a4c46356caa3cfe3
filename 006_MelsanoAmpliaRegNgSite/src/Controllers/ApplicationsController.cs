/*
 * Exposes the webhook settings of one application under api/applications/{id}: reading them,
 * reading the webhook secret, and replacing them. Each action first loads the application through
 * BusinessService. It then checks a permission for the current user on that application. Finally
 * it delegates to WebhookService and, for settings, converts the entity with ModelConverter.
 */
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Audit.Client;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System.Security.Claims;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[Route("api/applications")]
[ApiController]
public class ApplicationsController(BusinessService businessService, ModelConverter mc, WebhookService webhookService, IAuthorizationService authService)
    : BusinessController(businessService)
{
    private readonly ModelConverter mc = mc;
    private readonly WebhookService webhookService = webhookService;
    private readonly IAuthorizationService authService = authService;

    [HttpGet("{id}/webhook-settings")]
    public async Task<WebhookSettingsModel> GetWebhookSettings(Guid id)
    {
        Application app = await BusinessService.GetApplicationAsync(id);
        // Reading the settings requires EditApplication, the same permission as changing them.
        await authService.RequirePermissionAsync(User, app, Api.Permissions.EditApplication);

        return mc.ToModel(webhookService.GetSettings(app));
    }

    [HttpGet("{id}/webhook-settings/secret")]
    public async Task<WebhookSettingsSecretResponse> GetWebhookSecret(Guid id)
    {
        Application app = await BusinessService.GetApplicationAsync(id);
        // The secret uses ViewApplicationConfiguration instead, and its response comes straight
        // from WebhookService without ModelConverter.
        await authService.RequirePermissionAsync(User, app, Api.Permissions.ViewApplicationConfiguration);
        return await webhookService.GetWebhookSecretAsync(app);
    }

    [HttpPut("{id}/webhook-settings")]
    public async Task<WebhookSettingsModel> UpdateWebhookSettings(Guid id, WebhookSettingsRequest request)
    {
        Application app = await BusinessService.GetApplicationAsync(id);
        // The check runs before UpdateSettingsAsync, so nothing is written until the permission
        // check has run. The entity returned by the service, not the request, is what gets mapped
        // back.
        await authService.RequirePermissionAsync(User, app, Api.Permissions.EditApplication);
        Entities.WebhookSettings settings = await webhookService.UpdateSettingsAsync(app, request);

        return mc.ToModel(settings);
    }
}
