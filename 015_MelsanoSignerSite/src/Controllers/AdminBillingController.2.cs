/*
 * Exposes admin HTTP endpoints for billing: global and per-organization settings, integration
 * updates, and billing plan create, read, update, delete and listing. Every action requires the
 * OrganizationManageBillingSettings permission. The two settings reads, the integrations update
 * and the organization settings update check BillingConfig first and throw the BillingNotEnabled
 * API error before any service call. The plan actions go straight to the plan repository or
 * services without that check. Reads go through BillingService or the repositories, and writes go
 * through BillingPlanService or WebhookService.
 */
using Melsano.Signer.Api;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Api.Configuration;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Controllers;

[ApiController]
[Route("api/admin/billing")]
public class AdminBillingController : BusinessController
{
    /// <summary>
    /// Despite its field name, this service handles both the global settings read and the
    /// single-plan lookup.
    /// </summary>
    private readonly BillingService billingSettingsService;
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly ExceptionBuilder exception;
    private readonly WebhookService webhookService;
    private readonly IOptions<BillingConfig> billingConfig;
    private readonly BillingPlanService billingPlanService;
    private readonly BillingPlanRepository billingPlanRepository;

    public AdminBillingController(
        BusinessService businessService,
        BillingService billingSettingsService,
        SubscriptionRepository subscriptionRepository,
        IOptions<AppGeneralConfig> appGeneralConfig,
        ExceptionBuilder exception,
        WebhookService webhookService,
        IOptions<BillingConfig> billingConfig,
        BillingPlanService billingPlanService,
        BillingPlanRepository billingPlanRepository) : base(businessService)
    {
        this.billingSettingsService = billingSettingsService;
        this.subscriptionRepository = subscriptionRepository;
        this.appGeneralConfig = appGeneralConfig;
        this.exception = exception;
        this.webhookService = webhookService;
        this.billingConfig = billingConfig;
        this.billingPlanService = billingPlanService;
        this.billingPlanRepository = billingPlanRepository;
    }

    [HttpGet("settings")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task<BillingRootSettingsModel> GetBillingSettings(
       )
    {
        // Checked before anything else, so a deployment with billing switched off gets the
        // BillingNotEnabled error instead of settings data.
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.BillingNotEnabled);
        }

        var result = await billingSettingsService.GetSettingsAsync();

        return result;

    }

    [HttpGet("organizations/{organizationId}/settings")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task<BillingOrganizationSettingsModel> GetBillingSettings(Guid organizationId
       )
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.BillingNotEnabled);
        }

        // The organization is loaded through the subscription repository. The loaded record, not
        // the id, is passed to the settings service, which builds the returned model from it.
        var organization = await subscriptionRepository.SelectByIdAsync(organizationId);

        var result = await billingSettingsService.GetOrganizationSettingsModelAsync(organization);

        return result;

    }

    [HttpPut("integrations")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task UpdateIntegrations(BillingIntegrationsModel model)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.BillingNotEnabled);
        }

        // Integration settings are saved through the webhook service rather than the billing
        // service, and the action returns no body.
        await webhookService.UpdateBillingIntegrationsAsync(model);

    }

    [HttpPost("organizations/{organizationId}/settings")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task UpdateBillingSettings(Guid organizationId, BillingOrganizationUpdateSettingsRequest model)
    {
        if (!billingConfig.Value.Enabled)
        {
            throw exception.Api(ErrorCodes.BillingNotEnabled);
        }

        // The route's organization id is passed alongside the body to select whose subscription
        // settings change.
        await billingPlanService.UpdateSubscriptionSettingsAsync(organizationId, model);

    }

    [HttpGet("billing-plans")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task<PaginatedSearchResponse<BillingPlanDisplayModel>> ListBillingPlansPaginated(
        [FromQuery] BillingPlanListParameters searchParams
     )
    {
        var response = await billingPlanRepository.ListPaginatedAsync(searchParams);

        return response;
    }

    [HttpGet("billing-plans/{id}")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task<BillingPlanModel> GetBillingPlan(Guid id)
    {
        // The single-plan read goes through BillingService, while create, update and delete go
        // through BillingPlanService.
        var billingPlanModel = await billingSettingsService.GetBillingPlanAsync(id);

        return billingPlanModel;
    }

    [HttpPost("billing-plans")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task<BillingPlanModel> CreateBillingPlan(BillingPlanData request)
    {
        var billingPlanModel = await billingPlanService.CreateAsync(request);

        return billingPlanModel;
    }

    [HttpPut("billing-plans/{id}")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task UpdateBillingPlan(Guid id, BillingPlanData request)
    {
        // The plan is chosen by the route id and receives the same BillingPlanData shape that
        // creation takes.
        await billingPlanService.UpdateAsync(id, request);
    }

    [HttpDelete("billing-plans/{id}")]
    [RequirePermission(Permissions.OrganizationManageBillingSettings)]
    public async Task DeleteBillingPlan(Guid id)
    {
        await billingPlanService.DeleteAsync(id);
    }
}
