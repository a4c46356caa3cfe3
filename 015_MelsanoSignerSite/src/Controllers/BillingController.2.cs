/*
 * Serves the api/billing endpoints that read and change an organization's billing data: price
 * table, notified e-mail list, billing details, billing information and billing plan. Most actions
 * answer on two routes, one with an organizationId segment and one without. Four of them follow
 * the same sequence: reject the call when BillingConfig disables billing, resolve the Subscription
 * through SubscriptionService, require a billing permission for the current User on it, then read
 * or write through the billing, invoice or gateway services. The plan endpoints skip that sequence
 * and go straight to BillingService or BillingPlanService.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/billing")]
    public class BillingController : BusinessController
    {
        /// <summary>
        /// Used only to save the notified-e-mail change; the other writes go through services.
        /// </summary>
        private readonly AppDbContext dbContext;

        private readonly BusinessService businessService;
        private readonly BillingService billingService;
        private readonly SubscriptionService subscriptionService;
        private readonly IAuthorizationService authService;
        private readonly GatewayCustomerService gatewayCustomerService;
        private readonly ModelConverter mc;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;
        private readonly ExceptionBuilder exception;

        private readonly IOptions<BillingConfig> billingConfig;
        private readonly InvoiceService invoiceService;
        private readonly BillingPlanService billingPlanService;

        /// <summary>
        /// All dependencies are injected; businessService is both stored here and passed to the
        /// base class.
        /// </summary>
        public BillingController(AppDbContext dbContext,
                                 BusinessService businessService,
                                 BillingService billingService,
                                 SubscriptionService subscriptionService,
                                 IAuthorizationService authService,
                                 GatewayCustomerService gatewayCustomerService,
                                 ModelConverter modelConverter,
                                 IOptions<AppGeneralConfig> appGeneralConfig,
                                 IOptions<PaymentGatewayConfig> paymentGatewayConfig,
                                 ExceptionBuilder exception,
                                 IOptions<BillingConfig> billingConfig,
                                 InvoiceService invoiceService,
                                 BillingPlanService billingPlanService)
            : base(businessService)
        {
            this.dbContext = dbContext;
            this.businessService = businessService;
            this.billingService = billingService;
            this.subscriptionService = subscriptionService;
            this.authService = authService;
            this.gatewayCustomerService = gatewayCustomerService;
            this.mc = modelConverter;
            this.appGeneralConfig = appGeneralConfig;
            this.paymentGatewayConfig = paymentGatewayConfig;
            this.exception = exception;
            this.billingConfig = billingConfig;
            this.invoiceService = invoiceService;
            this.billingPlanService = billingPlanService;
        }

        /// <summary>
        /// Both route templates reach this action; on the shorter one organizationId has no route
        /// value and is null.
        /// </summary>
        [HttpGet("price-table")]
        [HttpGet("organizations/{organizationId}/price-table")]
        public async Task<List<TransactionPriceModel>> GetOrganizationPriceTable(Guid? organizationId)
        {
            // The check runs before any lookup, so with billing disabled no subscription is
            // resolved and the call fails with ErrorCodes.BillingOptimized.
            if (!billingConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.BillingOptimized);
            }

            // A null organizationId is passed on unchanged, and the service returns the
            // Subscription that the later steps act on.
            Subscription sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            // Permission is required before the settings are read, so the read runs only after
            // this call completes.
            await authService.RequirePermissionAsync(User, sub, Permissions.BillingRead);

            Classes.Dto.SubscriptionBillingSettingsDto billingSettingsDto = await billingService.GetSubscriptionBillingSettingsAsync(sub);

            // Only the price table from the settings DTO is returned to the caller.
            return billingSettingsDto.PriceTable;
        }

        [HttpPut("notified-emails")]
        [HttpPut("organizations/{organizationId}/notified-emails")]
        public async Task UpdateOrganizationNotifiedEmails(Guid? organizationId, List<string> newNotifiedEmails)
        {
            if (!billingConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.BillingOptimized);
            }

            Subscription sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            // Writes need BillingUpdate, while the read endpoints require BillingRead.
            await authService.RequirePermissionAsync(User, sub, Permissions.BillingUpdate);

            // The service receives the current storage id and the new list and returns the id to
            // keep, which replaces the old one on sub.
            sub.BillingNotifiedEmailsJsonStorageId = await billingService.UpdateNotifiedEmailsJsonAsync(
                sub.BillingNotifiedEmailsJsonStorageId, newNotifiedEmails);

            // Persists the pending changes on this context, including the reassigned storage id;
            // without it the new id would not be saved.
            await dbContext.SaveChangesAsync();
        }


        [HttpGet("details")]
        [HttpGet("organizations/{organizationId}/details")]
        public async Task<BillingDetailsModel> GetDetails(Guid? organizationId)
        {
            if (!billingConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.BillingOptimized);
            }

            Subscription sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            await authService.RequirePermissionAsync(User, sub, Permissions.BillingRead);

            BillingInformationModel billingInfo = await subscriptionService.GetBillingInformationAsync(sub);

            // The settings model is changed before conversion, so the pending plan carries its
            // invoice id into the final model.
            BillingOrganizationSettingsModel billingSettings = await billingService.GetOrganizationSettingsModelAsync(sub);
            if (billingSettings.PendingBillingPlan != null)
            {
                // The null-conditional leaves GatewayInvoiceId null when no pending invoice is
                // found.
                billingSettings.PendingBillingPlan.GatewayInvoiceId = (await invoiceService.GetPendingBillingPlanGatewayInvoiceAsync(sub))?.Id;
            }

            // Combines billing information, settings, the subscription and the current User into
            // one response model.
            BillingDetailsModel model = mc.ToModel(billingInfo, billingSettings, sub, User);
            return model;
        }

        [HttpPut("billing-information")]
        [HttpPut("organizations/{organizationId}/billing-information")]
        public async Task UpdateBillingInformation(Guid? organizationId,
            [FromBody] BillingInformationModel request)
        {
            if (!billingConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.BillingOptimized);
            }

            Subscription sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            await authService.RequirePermissionAsync(User, sub, Permissions.BillingUpdate);

            // With the payment gateway enabled, billing information goes through
            // GatewayCustomerService; otherwise it is written by SubscriptionService directly.
            if (paymentGatewayConfig.Value.Enabled)
            {
                await gatewayCustomerService.UpdateBillingInformationForSubscriptionAsync(sub, request);
            }
            else
            {
                // The true argument is passed as-is to UpdateBillingInformationAsync.
                await subscriptionService.UpdateBillingInformationAsync(sub, request, true);
            }

        }

        /// <summary>
        /// Open to anonymous callers, with no billing-enabled check and no subscription lookup
        /// before the service call.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("plan")]
        public async Task<BillingPlanModel> GetBillingPlan()
        {
            BillingPlanModel billingPlan = await billingService.GetBillingPlanAsync();

            return billingPlan;
        }

        [HttpPut("plan")]
        [HttpPut("organizations/{organizationId}/plan")]
        public async Task UpdateOrganizationBillingPlan(Guid? organizationId, BillingPlanUpdateRequest request)
        {
            // The whole sequence, including any handling of a null organizationId, is left to
            // BillingPlanService, which also gets the caller's principal.
            await billingPlanService.UpdateOrganizationBillingPlanAsync(organizationId, User, request);
        }
    }
}
