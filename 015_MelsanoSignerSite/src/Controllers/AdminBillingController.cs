/*
 * Exposes admin HTTP endpoints for billing: root and per-organization settings, payment gateway
 * settings, billing webhook integrations, and create, read, update and delete for billing plans.
 * Each action hands its work to an injected service or repository. Every action carries the same
 * ReadBillingConfigs permission attribute. The settings, integrations and organization update
 * actions first check the BillingConfig Enabled flag and fail with a BillingDisabled API error.
 * The gateway and plan actions run without that check.
 */
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Api;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Administration billing endpoints.
/// </summary>
[ApiController]
[Route("api/admin/billing")]
public class AdminBillingController(
    BusinessService businessService,
    BillingService billingSettingsService,
    SubscriptionRepository subscriptionRepository,
    IOptions<AppGeneralConfig> appGeneralConfig,
    ExceptionBuilder exception,
    WebhookService webhookService,
    IOptions<BillingConfig> billingConfig,
    BillingPlanService billingPlanService,
    BillingPlanRepository billingPlanRepository,
    PaymentGatewaySettingsService paymentGatewaySettingsService) : BusinessController(businessService)
{
    /// <summary>
    /// Gets the root billing settings.
    /// </summary>
    [HttpGet("settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task<BillingRootSettingsModel> GetBillingSettings()
    {
        // When billing is disabled the action stops here with the BillingDisabled API error built
        // by ExceptionBuilder, so the settings service is never called.
        if (!billingConfig.Value.Enabled)
            throw exception.Api(Api.ErrorCodes.BillingDisabled);

        // The model from BillingService is returned as is; the controller adds no mapping.
        return await billingSettingsService.GetSettingsAsync();
    }

    /// <summary>
    /// Retrieves administered organization billing settings.
    /// </summary>
    [HttpGet("organizations/{organizationId}/settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task<BillingOrganizationSettingsModel> GetBillingSettings(Guid organizationId)
    {
        // Same disabled-billing guard as the root settings action; it runs before the subscription
        // lookup.
        if (!billingConfig.Value.Enabled)
            throw exception.Api(Api.ErrorCodes.BillingDisabled);

        // The subscription is fetched with the organization id as its key, and whatever the
        // repository returns is passed on unchanged.
        var subscription = await subscriptionRepository.SelectByIdAsync(organizationId);

        // BillingService builds the organization settings model from that subscription entity.
        return await billingSettingsService.GetOrganizationSettingsModelAsync(subscription);
    }

    /// <summary>
    /// Gets payment gateway settings.
    /// </summary>
    [HttpGet("gateway-settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public PaymentGatewaySettingsModel GetGatewaySettings()
        => paymentGatewaySettingsService.Get();

    /// <summary>
    /// Updates payment gateway settings.
    /// </summary>
    [HttpPut("gateway-settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task UpdateGatewaySettings(PaymentGatewaySettingsUpdateRequest request)
        => await paymentGatewaySettingsService.UpdateAsync(request ?? new PaymentGatewaySettingsUpdateRequest(), HttpContext.RequestAborted);

    /// <summary>
    /// Restores the default payment gateway settings.
    /// </summary>
    [HttpDelete("gateway-settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task RestoreDefaultGatewaySettings()
        => await paymentGatewaySettingsService.RestoreDefaultAsync(HttpContext.RequestAborted);

    /// <summary>
    /// Updates the system billing integrations (webhooks).
    /// </summary>
    /// <param name="model">The webhook updates.</param>
    [HttpPut("integrations")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task UpdateIntegrations(BillingIntegrationsModel model)
    {
        // The guard comes first, so webhooks are never changed while billing is disabled.
        if (!billingConfig.Value.Enabled)
            throw exception.Api(Api.ErrorCodes.BillingDisabled);

        // WebhookService receives the whole integrations model; the action returns no body.
        await webhookService.UpdateBillingIntegrationsAsync(model);
    }

    /// <summary>
    /// Updates the organization billing settings.
    /// </summary>
    /// <param name="organizationId">The identifier.</param>
    /// <param name="model">The data model.</param>
    [HttpPost("organizations/{organizationId}/settings")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task UpdateBillingSettings(Guid organizationId, BillingOrganizationUpdateSettingsRequest model)
    {
        // Same disabled-billing guard, checked before any subscription settings are touched.
        if (!billingConfig.Value.Enabled)
            throw exception.Api(Api.ErrorCodes.BillingDisabled);

        // The route id and the request go straight to BillingPlanService; this action does no
        // lookup of its own.
        await billingPlanService.UpdateSubscriptionSettingsAsync(organizationId, model);
    }

    /// <summary>
    /// Search billing plans.
    /// </summary>
    /// <param name="searchParams">The parameters.</param>
    /// <returns></returns>
    [HttpGet("billing-plans")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task<PaginatedSearchResponse<BillingPlanDisplayModel>> ListBillingPlansPaginated(
        [FromQuery] BillingPlanListParameters searchParams)
    {
        // Query-string values are bound into BillingPlanListParameters, and the repository's paged
        // response is returned as is; plan listing has no billing-enabled check.
        return await billingPlanRepository.ListPaginatedAsync(searchParams);
    }

    /// <summary>
    /// Retrieve a single billing plan by identifier.
    /// </summary>
    /// <param name="id">The plan identifier.</param>
    /// <returns></returns>
    [HttpGet("billing-plans/{id}")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task<BillingPlanModel> GetBillingPlan(Guid id)
    {
        // Single plans are read through BillingService, not through the plan repository used for
        // listing.
        return await billingSettingsService.GetBillingPlanAsync(id);
    }

    /// <summary>
    /// Create a new billing plan.
    /// <param name="request">The plan data.</param>
    /// </summary>
    [HttpPost("billing-plans")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task<BillingPlanModel> CreateBillingPlan(BillingPlanData request)
    {
        // The model returned by BillingPlanService after creation becomes the response body.
        return await billingPlanService.CreateAsync(request);
    }

    /// <summary>
    /// Updates the plan named by the route id with the body data; nothing is returned.
    /// </summary>
    [HttpPut("billing-plans/{id}")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task UpdateBillingPlan(Guid id, BillingPlanData request)
    {
        await billingPlanService.UpdateAsync(id, request);
    }

    /// <summary>
    /// Deletes informed billing plan.
    /// </summary>
    [HttpDelete("billing-plans/{id}")]
    [RequirePermission(Api.Permissions.ReadBillingConfigs)]
    public async Task DeleteBillingPlan(Guid id)
    {
        // Deletion by route id is handed to BillingPlanService; the action returns no body.
        await billingPlanService.DeleteAsync(id);
    }
}
