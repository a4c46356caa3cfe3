using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace Melsano.Signer.Site.Controllers;

/// <summary>
/// Manages the Billing details.
/// </summary>
[ApiController]
[Route("api/billing")]
public class BillingController : BusinessController
{
	private readonly AppDbContext dbContext;
	private readonly BusinessService businessService;
	private readonly BillingService billingService;
	private readonly SubscriptionService subscriptionService;
	private readonly IAuthorizationService authService;
	private readonly GatewayCustomerService gatewayCustomerService;
	private readonly ModelConverter mc;
	private readonly IOptions<AppGeneralConfig> appGeneralConfig;
	private readonly IPaymentGatewaySettingsProvider paymentGatewaySettings;
	private readonly ExceptionBuilder exception;
	private readonly IOptions<BillingConfig> billingConfig;
	private readonly InvoiceService invoiceService;
	private readonly BillingPlanService billingPlanService;

	/// <summary>
	/// Initializes a new instance of the BillingController class with the specified application data service.
	/// </summary>
	/// <param name="dbContext">The database context.</param>
	/// <param name="businessService">The business service.</param>
	/// <param name="authService">The authorization service.</param>
	/// <param name="modelConverter">The ModelConverter to transform the entities in the models.</param>
	/// <param name="appGeneralConfig">The appGeneralConfig where the application informations are.</param>
	public BillingController(AppDbContext dbContext, BusinessService businessService, BillingService billingService, SubscriptionService subscriptionService, IAuthorizationService authService, GatewayCustomerService gatewayCustomerService, ModelConverter modelConverter, IOptions<AppGeneralConfig> appGeneralConfig, IPaymentGatewaySettingsProvider paymentGatewaySettings, ExceptionBuilder exception, IOptions<BillingConfig> billingConfig, InvoiceService invoiceService, BillingPlanService billingPlanService) : base(businessService)
	{
		this.dbContext               = dbContext;
		this.businessService         = businessService;
		this.billingService         = billingService;
		this.subscriptionService     = subscriptionService;
		this.authService             = authService;
		this.gatewayCustomerService = gatewayCustomerService;
		this.mc                     = modelConverter;
		this.appGeneralConfig        = appGeneralConfig;
		this.paymentGatewaySettings = paymentGatewaySettings;
		this.exception               = exception;
		this.billingConfig           = billingConfig;
		this.invoiceService         = invoiceService;
		this.billingPlanService     = billingPlanService;
	}

	/// <summary>
	/// Gets the price table of a given organization.
	/// </summary>
	/// <param name="organizationId">The identifier of the organization.</param>
	/// <returns>An list of transaction prices.</returns>
	[HttpGet("price-table")]
	[HttpGet("organizations/{organizationId}/price-table")]
	public async Task<List<TransactionPriceModel>> GetOrganizationPriceTable(Guid? organizationId)
	{
		// Every organization endpoint checks this first, before resolving the organization or
		// checking permissions. When billing is off, callers get BillingDisabled whatever id or
		// rights they have.
		if (!billingConfig.Value.Enabled)
		{
			throw exception.Api(ErrorCodes.BillingDisabled);
		}

		// The short route carries no organization id, so organizationId is null there and the
		// organization is inferred by the service.
		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

		// The permission is checked against the resolved subscription, not the raw id. Read
		// actions require OrganizationBillingGet and write actions OrganizationBillingUpdate.
		await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationBillingGet);

		var billingSettings = await billingService.GetSubscriptionBillingSettingsAsync(sub);
		return billingSettings.PriceTable;
	}

	/// <summary>
	/// Updates notified emails for a specified organization.
	/// </summary>
	/// <param name="organizationId">The unique identifier of the organization to update notified emails for. Must be a valid organization ID the
	/// caller has permission to access.</param>
	/// <param name="newNotifiedEmails">A list of email addresses to set as the new notified recipients for the organization.</param>
	[HttpPut("notified-emails")]
	[HttpPut("organizations/{organizationId}/notified-emails")]
	public async Task UpdateOrganizationNotifiedEmails(Guid? organizationId, List<string> newNotifiedEmails)
	{
		if (!billingConfig.Value.Enabled)
		{
			throw exception.Api(ErrorCodes.BillingDisabled);
		}

		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

		await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationBillingUpdate);

		// The service returns the storage id to keep, which may differ from the one passed in. It
		// is stored on the entity, and the SaveChangesAsync call below persists it. Without that
		// call the new id would be lost.
		sub.BillingNotifiedEmailsJsonStorageId = await billingService.UpdateNotifiedEmailsJsonAsync(sub.BillingNotifiedEmailsJsonStorageId, newNotifiedEmails);
		await dbContext.SaveChangesAsync();
	}

	/// <summary>
	/// Gets the billing details and settings for a specified organization.
	/// </summary>
	/// <remarks>
	/// This method returns a comprehensive model containing all billing-related information and settings for
	/// the specified organization, including both the billing details and organizational billing preferences.
	/// </remarks>
	/// <param name="organizationId">The unique identifier of the organization for which to retrieve billing details. If null, the operation targets
	/// the user's default organization.</param>
	/// <returns>A <see cref="BillingDetailsModel"/> containing billing information and related settings for the specified
	/// organization.</returns>
	[HttpGet("details")]
	[HttpGet("organizations/{organizationId}/details")]
	public async Task<BillingDetailsModel> GetDetails(Guid? organizationId)
	{
		if (!billingConfig.Value.Enabled)
		{
			throw exception.Api(ErrorCodes.BillingDisabled);
		}

		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

		await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationBillingGet);

		var info = await subscriptionService.GetBillingInformationAsync(sub);
		var settings = await billingService.GetOrganizationSettingsModelAsync(sub);

		// The gateway invoice id is only looked up when a plan change is pending. It stays null
		// when no matching gateway invoice is found.
		if (settings.PendingBillingPlan != null)
		{
			var pendingInvoice = await invoiceService.GetPendingBillingPlanGatewayInvoiceAsync(sub);
			settings.PendingBillingPlan.GatewayInvoiceId = pendingInvoice?.Id;
		}

		return mc.ToModel(info, settings, sub, User);
	}

	/// <summary>
	/// Updates the billing information of the specified organization.
	/// </summary>
	/// <remarks>
	/// The method ensures that the user has the necessary permissions to modify the billing information 
	/// for the specified organization.
	/// </remarks>
	/// <param name="organizationId">The unique identifier of the organization whose billing information is being updated.</param>
	/// <param name="request">The request containing the updated billing information. This includes details such as the organization's name, tax
	/// identification number, and address.</param>
	[HttpPut("billing-information")]
	[HttpPut("organizations/{organizationId}/billing-information")]
	public async Task UpdateBillingInformation(Guid? organizationId, [FromBody] BillingInformationModel request)
	{
		if (!billingConfig.Value.Enabled)
		{
			throw exception.Api(ErrorCodes.BillingDisabled);
		}

		var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

		await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationBillingUpdate);

		// The gateway setting is read on each request. When enabled, the external gateway is
		// updated; otherwise only the local billing information is written.
		if (paymentGatewaySettings.Get().General.Enabled)
		{
			// Update the external gateway, passing the local entity.
			await gatewayCustomerService.UpdateBillingInformationForSubscriptionAsync(sub, request);
		}
		else
		{
			// Replicate the local data to the SubscriptionBillingInformation
			await subscriptionService.UpdateBillingInformationAsync(sub, request, true);
		}
	}

	/// <summary>
	/// Retrieves the current billing plan information.
	/// </summary>
	/// <returns>The model with billing plan information.</returns>
	[AllowAnonymous]
	[HttpGet("plan")]
	public async Task<BillingPlanModel> GetBillingPlan()
	{
		// Anonymous, with no billing-enabled check and no organization. The result does not depend
		// on the caller.
		return await billingService.GetBillingPlanAsync();
	}

	/// <summary>
	/// Updates the billing plan for the current organization to the specified new plan.
	/// </summary>
	/// <param name="organizationId">The unique identifier of the organization for which to update the billing plan.</param>
	/// <param name="request">The object containing the identifier of the new billing plan to assign to the organization.</param>
	[HttpPut("plan")]
	[HttpPut("organizations/{organizationId}/plan")]
	public async Task UpdateOrganizationBillingPlan(Guid? organizationId, BillingPlanUpdateRequest request)
	{
		// This action does no enabled or permission check of its own. It hands the raw
		// organization id and the caller's principal to the plan service.
		await billingPlanService.UpdateOrganizationBillingPlanAsync(organizationId, User, request);
	}
}
