/*
 * Exposes HTTP endpoints under api/billing-plans for listing plans, pricing, hiring a plan, paying
 * or cancelling a pending payment, and fetching bank slip or Pix payment files. Most actions hand
 * the caller's User to the billing plan service, which does the work. Listing and cancelling
 * instead resolve the organization first and require ManageBillingPlans before acting. Payment
 * files take two steps: a POST looks up the pending gateway invoice for the caller and returns a
 * download link from the access ticket provider. The GET that link points at is authorized by that
 * ticket, not by user identity, and streams the file through a shared helper.
 */
using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Authorization;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;

namespace Melsano.Signer.Site.Controllers
{
    [ApiController]
    [Route("api/billing-plans")]
    public class BillingPlansController : BusinessController
    {
        private readonly SubscriptionService subscriptionService;
        private readonly BillingService billingService;
        private readonly BillingPlanService billingPlanService;
        private readonly IAuthorizationService authService;
        private readonly InvoiceService invoiceService;
        private readonly ModelConverter mc;
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly GatewayInvoiceRepository gatewayInvoiceRepository;

        public BillingPlansController(BusinessService businessService,
            SubscriptionService subscriptionService,
            BillingService billingService,
            BillingPlanService billingPlanService,
            IAuthorizationService authService,
     InvoiceService invoiceService,
     ModelConverter mc,
     IAccessTicketProvider accessTicketProvider,
     GatewayInvoiceRepository gatewayInvoiceRepository) : base(businessService)
        {
            this.subscriptionService = subscriptionService;
            this.billingService = billingService;
            this.billingPlanService = billingPlanService;
            this.authService = authService;
            this.invoiceService = invoiceService;
            this.mc = mc;
            this.accessTicketProvider = accessTicketProvider;
            this.gatewayInvoiceRepository = gatewayInvoiceRepository;
        }

        /// <summary>
        /// Answers both api/billing-plans and api/billing-plans/organizations/{organizationId}. On
        /// the first route organizationId is null and the organization is inferred. The permission
        /// check runs before the search, so a caller without ManageBillingPlans gets no plan list.
        /// </summary>
        [HttpGet]
        [HttpGet("organizations/{organizationId}")]
        public async Task<List<BillingPlanDisplayModel>> ListAvailableBillingPlans(Guid? organizationId)
        {
            // Find the organization
            var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            // Request a specific permission
            await authService.RequirePermissionAsync(User, sub, Permissions.ManageBillingPlans);

            // Search for possible billing plans
            return await billingService.ListAvailableBillingPlansForSubscriptionAsync(sub);
        }

        /// <summary>
        /// organizationId is not part of the route, so it binds from the query string. The service
        /// receives User to apply its own checks.
        /// </summary>
        [HttpGet("{id}/price")]
        public async Task<BillingPlanPriceModel> GetBillingPlanPrice(Guid id, Guid? organizationId)
        {
            return await billingPlanService.GetBillingPlanPriceAsync(id, organizationId, User);
        }

        [HttpGet("pending/payments/{gatewayInvoiceId}")]
        public async Task<BillingPlanPriceModel> GetBillingPlanPendingPayment(Guid gatewayInvoiceId)
        {
            return await billingPlanService.GetPendingPaymentAsync(gatewayInvoiceId, User);
        }

        /// <summary>
        /// Under ApiController the request binds from the body. The service result is returned
        /// unchanged.
        /// </summary>
        [HttpPost("{id}/payment")]
        public async Task<BillingPlanPaymentResponse> HirePlan(Guid id, BillingPlanPaymentRequest request)
        {
            var result = await billingPlanService.HirePlanAsync(id, User, request);

            return result;
        }

        [HttpPost("pending/payments/{gatewayInvoiceId}")]
        public async Task PayForPendingGatewayInvoice(Guid gatewayInvoiceId, CreditcardPayInvoiceRequest request)
        {
            await billingPlanService.PayForPendingGatewayInvoiceAsync(gatewayInvoiceId, request, User);
        }

        /// <summary>
        /// organizationId comes from the query; when absent the organization is inferred, as in
        /// listing. The permission check comes before CancelPendingAsync, so nothing is removed for
        /// a caller who fails it.
        /// </summary>
        [HttpDelete("pending")]
        public async Task CancelPendingPlan([FromQuery] Guid? organizationId)
        {
            // Find subscription
            var sub = await subscriptionService.GetOrInferOrganizationAsync(organizationId);

            // Check permission
            await authService.RequirePermissionAsync(User, sub, Permissions.ManageBillingPlans);

            // Wipe out
            await billingPlanService.CancelPendingAsync(sub);
        }

        [HttpPost("payments/{gatewayInvoiceId}/bankslip")]
        public async Task<TicketModel> GetBankslipTicketForGatewayInvoice(Guid gatewayInvoiceId)
        {
            // The returned invoice is discarded; the call only matters for its lookup against the
            // caller, and if it throws, no link is issued.
            await billingPlanService.GetPendingPaymentGatewayInvoiceAsync(gatewayInvoiceId, User);
            
            // This path matches the route of DownloadBankSlipPaymentFile, so the link leads to
            // that ticket-authorized action.
            var location = accessTicketProvider.GetDownloadLink($"/api/billing-plans/payments/{gatewayInvoiceId}/bankslip");
            return new TicketModel { Location = location };
        }

        [HttpPost("payments/{gatewayInvoiceId}/pix")]
        public async Task<InvoicePixModel> GetPixPaymentDetailsForGatewayInvoice(Guid gatewayInvoiceId)
        {
            var gatewayInvoice = await billingPlanService.GetPendingPaymentGatewayInvoiceAsync(gatewayInvoiceId, User);
            // This path matches the route of DownloadPixPaymentFile, which serves the QR code
            // image.
            var location = accessTicketProvider.GetDownloadLink($"/api/billing-plans/payments/{gatewayInvoiceId}/pix/qr-code");

            return mc.ToModel(gatewayInvoice, location);
        }

        /// <summary>
        /// Shared by both download actions. Unlike the POST actions, no User is passed here; these
        /// actions rely on the access ticket attribute. The invoice service returns the stream,
        /// file name and MIME type for the requested method type.
        /// </summary>
        private async Task<IActionResult> getPaymentFileAsync(Guid gatewayInvoiceId, PaymentMethodTypes type, bool preview)
        {
            var gatewayInvoice = await gatewayInvoiceRepository.SelectByIdAsync(gatewayInvoiceId);
            var (stream, filename, mimeType) = await invoiceService.GetPaymentMethodFileAsync(gatewayInvoice, type);

            // With preview, File gets no download name, so no attachment Content-Disposition is
            // set and a browser can show the file inline. Otherwise the file name turns the
            // response into a download.
            if (preview)
            {
                return File(stream, mimeType);
            }

            return File(stream, mimeType, filename);
        }

        /// <summary>
        /// preview defaults to true, so a link without a preview value shows the QR code inline,
        /// and preview=false forces a download.
        /// </summary>
        [HttpGet("payments/{gatewayInvoiceId}/pix/qr-code")]
        [AuthorizeByAccessTicket]
        public async Task<IActionResult> DownloadPixPaymentFile(Guid gatewayInvoiceId, bool preview = true)
        {
            var file = await getPaymentFileAsync(gatewayInvoiceId, PaymentMethodTypes.Pix, preview);

            return file;
        }

        /// <summary>
        /// Same flow as the Pix download, with the BankSlip method type.
        /// </summary>
        [HttpGet("payments/{gatewayInvoiceId}/bankslip")]
        [AuthorizeByAccessTicket]
        public async Task<IActionResult> DownloadBankSlipPaymentFile(Guid gatewayInvoiceId, bool preview = true)
        {
            var file = await getPaymentFileAsync(gatewayInvoiceId, PaymentMethodTypes.BankSlip, preview);

            return file;
        }
    }
}
