/*
 * Exposes an organization's webhooks and their delivery history over HTTP: listing, reading,
 * pausing, resuming, clearing suspension, test sends, single resends and bulk resends. Each action
 * first calls RequireSubscription, which loads the subscription for the route's organization id
 * and checks the ManageWebhooks permission on it; the work then goes to the webhook service or the
 * delivery repository. Delivery details returned to callers pass through
 * ToOrganizationDetailsModel, which strips the response body.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Every action sits under this prefix, and its orgId guid is the key each action uses to scope its
/// work.
/// </summary>
[ApiController]
[Route("api/organizations/{orgId:guid}")]
public class OrganizationWebhooksController(
    BusinessService businessService,
    SubscriptionRepository subscriptionRepository,
    WebhookDeliveryRepository webhookDeliveryRepository,
    WebhookService webhookService,
    IAuthorizationService authService,
    ExceptionBuilder exception,
    ModelConverter mc) : BusinessController(businessService)
{
    /// <summary>
    /// These fields hold the primary-constructor arguments so the actions and helpers below can use
    /// them.
    /// </summary>
    private SubscriptionRepository _subscriptions = subscriptionRepository;
    private WebhookDeliveryRepository _deliveries = webhookDeliveryRepository;
    private WebhookService _webhooks = webhookService;
    private IAuthorizationService _auth = authService;
    private ExceptionBuilder _exc = exception;
    private ModelConverter _mc = mc;

    [HttpGet("webhooks")]
    public async Task<List<WebhookSummaryModel>> List(Guid orgId)
    {
        var sub = await RequireSubscription(orgId);
        return await _webhooks.GetWebhookSummariesAsync(sub);
    }

    [HttpGet("webhooks/{webhookId:guid}")]
    public async Task<WebhookSettingsModel> Get(Guid orgId, Guid webhookId)
    {
        var sub = await RequireSubscription(orgId);
        return await _webhooks.GetWebhookModelAsync(sub, webhookId);
    }

    [HttpPost("webhooks/{webhookId:guid}/pause")]
    public async Task Pause(Guid orgId, Guid webhookId)
    {
        var sub = await RequireSubscription(orgId);
        await _webhooks.SetPausedAsync(sub, webhookId, true);
    }

    [HttpPost("webhooks/{webhookId:guid}/resume")]
    public async Task Resume(Guid orgId, Guid webhookId)
    {
        var sub = await RequireSubscription(orgId);
        await _webhooks.SetPausedAsync(sub, webhookId, false);
    }

    [HttpPost("webhooks/{webhookId:guid}/clear-suspension")]
    public async Task ClearSuspension(Guid orgId, Guid webhookId)
    {
        var sub = await RequireSubscription(orgId);
        await _webhooks.ClearSuspensionAsync(sub, webhookId);
    }

    [HttpPost("webhooks/{webhookId:guid}/test")]
    public async Task<WebhookDeliveryDetailsModel> Test(Guid orgId, Guid webhookId, [FromBody(EmptyBodyBehavior = Microsoft.AspNetCore.Mvc.ModelBinding.EmptyBodyBehavior.Allow)] WebhookTestRequest? request, CancellationToken ct)
    {
        var sub = await RequireSubscription(orgId);
        // The body may be empty, so request can be null; a null event type is passed on unchanged
        // to TestAsync.
        var delivery = await _webhooks.TestAsync(sub, webhookId, request?.EventType, ct);
        return ToOrganizationDetailsModel(delivery);
    }

    // ----- Deliveries -----

    [HttpGet("webhook-deliveries")]
    public async Task<PaginatedSearchResponse<WebhookDeliveryModel>> ListDeliveries(Guid orgId, [FromQuery] WebhookDeliveryListParameters searchParams)
    {
        // The returned subscription is not needed here; the call is made only for its permission
        // check.
        await RequireSubscription(orgId);
        // Whatever OrganizationId the query string supplied is overwritten, so results stay within
        // the organization that was checked; InstanceOnly is likewise reset to null.
        searchParams.OrganizationId = orgId;
        searchParams.InstanceOnly = null;
        var result = await _deliveries.SelectPaginatedAsync(searchParams);
        return new PaginatedSearchResponse<WebhookDeliveryModel>(result.Items.Select(d => _mc.ToModel(d)).ToList(), result.TotalCount);
    }

    [HttpPost("webhook-deliveries/resend-all")]
    public async Task<WebhookBulkResendResponse> ResendAll(Guid orgId, [FromBody] WebhookDeliveryListParameters filters)
    {
        var sub = await RequireSubscription(orgId);
        // A missing body becomes a default filter set; the response reports the count that
        // StartBulkResendAsync returns.
        var count = await _webhooks.StartBulkResendAsync(sub, filters ?? new WebhookDeliveryListParameters());
        return new WebhookBulkResendResponse { Count = count };
    }

    [HttpGet("webhook-deliveries/{deliveryId:guid}")]
    public async Task<WebhookDeliveryDetailsModel> GetDelivery(Guid orgId, Guid deliveryId)
    {
        await RequireSubscription(orgId);
        // The lookup uses both the organization id and the delivery id, so a delivery id from
        // another organization finds nothing and produces the WEBHOOK_DELIVERY_NOT_FOUND error.
        var delivery = await _deliveries.SelectBySubscriptionAsync(orgId, deliveryId) ?? throw _exc.Api(ErrorCodes.WEBHOOK_DELIVERY_NOT_FOUND);
        // Content is loaded before conversion so the details model is built from the full
        // delivery.
        await _deliveries.LoadContentAsync(delivery);
        return ToOrganizationDetailsModel(delivery);
    }

    [HttpPost("webhook-deliveries/{deliveryId:guid}/resend")]
    public async Task<WebhookDeliveryDetailsModel> Resend(Guid orgId, Guid deliveryId, CancellationToken ct)
    {
        await RequireSubscription(orgId);
        // Uses the same organization-scoped lookup as GetDelivery before handing the delivery to
        // ResendAsync.
        var delivery = await _deliveries.SelectBySubscriptionAsync(orgId, deliveryId) ?? throw _exc.Api(ErrorCodes.WEBHOOK_DELIVERY_NOT_FOUND);
        var result = await _webhooks.ResendAsync(delivery, ct);
        return ToOrganizationDetailsModel(result);
    }

    /// <summary>
    /// Organization-Admin details: the response body is left out.
    /// </summary>
    private WebhookDeliveryDetailsModel ToOrganizationDetailsModel(WebhookDelivery delivery)
    {
        var model = _mc.ToDetailsModel(delivery);
        // Cleared after conversion, so the Test, GetDelivery and Resend responses all omit the
        // body whatever ToDetailsModel filled in.
        model.ResponseBody = null;
        return model;
    }

    /// <summary>
    /// Loads the subscription, then demands the <see cref="Permissions.ManageWebhooks"/>
    /// permission on it.
    /// </summary>
    private async Task<Subscription> RequireSubscription(Guid orgId)
    {
        // The organization id from the route is used directly as the subscription id.
        var sub = await _subscriptions.SelectByIdAsync(orgId);
        await _auth.RequirePermissionAsync(User, sub, Permissions.ManageWebhooks);
        return sub;
    }

}
