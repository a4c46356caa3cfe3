/*
 * Exposes the organization (subscription) HTTP API under api/organizations. It covers reading
 * details, settings and users, deleting stored settings, managing webhooks, payment methods and
 * credit cards, and serving signature images and logos. Nearly every action follows the same
 * order: load the subscription through subscriptionRepository, await an authService permission
 * check against it, then hand off to a domain service, with mc turning entities or JSON settings
 * into response models. Routes without an organization id resolve one from
 * businessService.ApplicationSubscriptionId() or, for the personal/ payment routes, from
 * subscriptionService.GetOrInferOrganizationAsync with a null id. Configuration flags can move
 * some checks to the root subscription, so that only root-level holders of the permission may
 * rename organizations or change timestamper settings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Applications;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.SignatureImage;
using Melsano.Signer.Site.Classes;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Authorization;

namespace Melsano.Signer.Site.Controllers
{
    /// <summary>
    /// MVC controller whose actions share only the injected services and configuration below;
    /// per-request identity always comes from User or businessService.
    /// </summary>
    [ApiController]
    [Route("api/organizations")]
    public class OrganizationsController : BusinessController
    {
        /// <summary>
        /// Kept alongside the base class copy because some actions call it directly as
        /// businessService and others through the inherited BusinessService property.
        /// </summary>
        private readonly BusinessService businessService;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionAccessRepository subscriptionAccessRepository;
        private readonly SubscriptionService subscriptionService;
        private readonly SubscriptionAccessService subscriptionAccessService;
        private readonly IAuthorizationService authService;
        private readonly WebhookService webhookService;
        private readonly PaymentService paymentService;
        private readonly GatewayCustomerRepository gatewayCustomerRepository;
        private readonly GatewayCustomerService gatewayCustomerService;
        private readonly SignatureImageService signatureImageService;
        private readonly RoleAuthorizationService roleAuthorizationService;
        /// <summary>
        /// Converts entities, JSON setting objects and gateway data into the API models returned by
        /// the actions.
        /// </summary>
        private readonly ModelConverter mc;
        /// <summary>
        /// Supplies DisableOrganizationRenameByNonInstanceAdmin, which Put uses to pick the scope
        /// of its permission check.
        /// </summary>
        private readonly AppGeneralConfig appGeneralConfig;
        /// <summary>
        /// Supplies IsOpen; when it is false, Post and Delete also demand ListOrganizations at the
        /// root.
        /// </summary>
        private readonly AccessControlConfig accessControlConfig;
        /// <summary>
        /// Supplies Organization.DisableSettingsByNonInstanceAdmin, which decides whether
        /// timestamper changes are checked at the root or on the organization itself.
        /// </summary>
        private readonly TimestamperConfig timestamperConfig;

        /// <summary>
        /// All dependencies are injected; businessService also goes to the BusinessController base,
        /// which exposes it as BusinessService.
        /// </summary>
        public OrganizationsController(
            BusinessService businessService, 
            SubscriptionRepository subscriptionRepository, 
            SubscriptionAccessRepository subscriptionAccessRepository,
            SubscriptionService subscriptionService, 
            SubscriptionAccessService subscriptionAccessService, 
            ModelConverter mc,
            IAuthorizationService authService,
            IOptions<AppGeneralConfig> appGeneralConfig,
            WebhookService webhookService,
            PaymentService paymentService,
            GatewayCustomerRepository gatewayCustomerRepository,
            GatewayCustomerService gatewayCustomerService,
            SignatureImageService signatureImageService,
            IOptions<AccessControlConfig> accessControlConfig,
            RoleAuthorizationService roleAuthorizationService,
            IOptions<TimestamperConfig> timestamperConfig
            ) : base(businessService)
        {
            this.businessService = businessService;
            this.subscriptionRepository = subscriptionRepository;
            this.subscriptionAccessRepository = subscriptionAccessRepository;
            this.subscriptionService = subscriptionService;
            this.subscriptionAccessService = subscriptionAccessService;
            this.authService = authService;
            this.webhookService = webhookService;
            this.paymentService = paymentService;
            this.gatewayCustomerRepository = gatewayCustomerRepository;
            this.gatewayCustomerService = gatewayCustomerService;
            this.signatureImageService = signatureImageService;
            this.roleAuthorizationService = roleAuthorizationService;
            this.mc = mc;
            // The IOptions wrappers are unwrapped once here, so every action reads the
            // configuration values captured when the controller was built.
            this.appGeneralConfig = appGeneralConfig.Value;
            this.accessControlConfig = accessControlConfig.Value;
            this.timestamperConfig = timestamperConfig.Value;
        }

        /// <summary>
        /// Returns summary info for one organization by loading the subscription and converting it
        /// with mc.ToOrganizationModel.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<OrganizationInfoModel> Get(Guid id)
        {
            var org = await subscriptionRepository.SelectByIdAsync(id);

            return mc.ToOrganizationModel(org);
        }
        
        /// <summary>
        /// Builds the full details view by combining a repository query, permission-dependent
        /// fields, optional webhooks and the payment debt flag.
        /// </summary>
        [HttpGet("{id}/details")]
        public async Task<OrganizationDetailsModel> GetDetails(Guid id)
        {
            var sub = await subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(id);

            // This check runs before any detail is read, so the remaining queries are reached only
            // once the caller is cleared for OrganizationFullDetails.
            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            // A non-throwing boolean check; callers without edit rights still get the details, and
            // the flag tells SelectDetailsByIdAsync what to include for them.
            var hasPermission = roleAuthorizationService.HasPermission(User, Permissions.EditOrganizationDetails, sub);

            var model = await subscriptionRepository.SelectDetailsByIdAsync(id, User, hasPermission);

            // FillModel completes the model from the loaded entity and the current user, including
            // model.Permissions, which the next step reads.
            mc.FillModel(sub, model, User);

            // Webhooks are loaded only when the permissions just filled allow managing
            // integrations; otherwise model.Webhooks stays as the repository returned it.
            if (model.Permissions.ManageIntegrations)
            {
                var webhookJsons = await webhookService.GetWebhooksAsync(sub);

                // Each stored webhook JSON object is mapped one-to-one into its API model.
                model.Webhooks = webhookJsons.ConvertAll(w => mc.ToModel(w));
            }

            // Set last so the debt flag comes from subscriptionService rather than from the
            // repository query above.
            model.HasPaymentDebt = await subscriptionService.HasPaymentDebtAsync(sub);

            return model;
        }

        /// <summary>
        /// Returns the organization's applications in display form for an autocomplete field, after
        /// the same full-details check used by GetDetails.
        /// </summary>
        [HttpGet("{id}/applications/autocomplete")]
        public async Task<List<ApplicationDisplayModel>> GetApplications([FromRoute] Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            var items = await subscriptionRepository.GetSubscriptionApplicationsAutocompleteAsync(id);

            return items.ConvertAll(a => mc.ToDisplayModel(a));
        }

        /// <summary>
        /// Searches organizations with paging, limited to the set of subscriptions the calling
        /// agent belongs to, which is passed to the repository as the filter.
        /// </summary>
        [HttpGet]
        public async Task<PaginatedSearchResponse<OrganizationInfoModel>> List([FromQuery] PaginatedSearchParams searchParams)
        {
            var user = this.BusinessService.UserAgent();

            // The agent's subscriptions are fetched first and become the second argument, so
            // results never go beyond what GetAgentSubscriptionsAsync returns.
            return await subscriptionRepository.SelectNoPersonalByUserAndQueryAsync(searchParams, await this.BusinessService.GetAgentSubscriptionsAsync(user));
        }

        /// <summary>
        /// Lists the caller's recently used organizations; n caps the count and defaults to 10 when
        /// the query string omits it.
        /// </summary>
        [HttpGet("recent")]
        public async Task<OrganizationRecentResponse> GetUserRecentOrganizations(int n = 10)
        {
            var user = this.BusinessService.UserAgent();

            var userSubscriptions = await this.BusinessService.GetAgentSubscriptionsAsync(user);

            // Passes both the user id and the agent's subscriptions so the repository can rank
            // recent use among organizations the user still belongs to.
            var response = await subscriptionRepository.SelectRecentByUserAsync(user.Id, userSubscriptions, n);

            return response;
        }


        /// <summary>
        /// Pages through the organization's user accesses, with searchParams carrying the query and
        /// page settings.
        /// </summary>
        [HttpGet("{id}/users")]
        public async Task<PaginatedSearchResponse<OrganizationUserModel>> ListUsersPaginated(Guid id, [FromQuery] PaginatedSearchParams searchParams)
        {
            var subscription = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, subscription, Permissions.OrganizationFullDetails);

            var response = await subscriptionAccessRepository.SelectBySubscriptionIdPaginatedAsync(id, searchParams);

            return response;
        }

        /// <summary>
        /// Id-less variant for callers bound to an application; it resolves the organization from
        /// ApplicationSubscriptionId and reuses the id overload, so the permission check is
        /// identical.
        /// </summary>
        [DocumentedApi]
        [HttpGet("users")]
        public Task<PaginatedSearchResponse<OrganizationUserModel>> ListUsersPaginated([FromQuery] PaginatedSearchParams searchParams) =>
            this.ListUsersPaginated(this.businessService.ApplicationSubscriptionId(), searchParams);

        /// <summary>
        /// Reads the complete settings model; unlike the per-section reads below, it requires
        /// EditOrganizationSettings rather than OrganizationFullDetails.
        /// </summary>
        [HttpGet("{id}/settings")]
        public async Task<OrganizationSettingsModel> GetSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            var model = await subscriptionService.GetOrganizationSettingsAsync(sub);
            return model;
        }

        /// <summary>
        /// Returns the general settings section, converting the stored JSON object through mc.
        /// </summary>
        [HttpGet("{id}/settings/general")]
        public async Task<OrganizationGeneralSettingsModel> GetGeneralSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            var jsonModel = await subscriptionService.GetOrganizationGeneralSettingsAsync(sub);
            var model = mc.ToModel(jsonModel);
            return model;
        }
        
        /// <summary>
        /// Returns the tags settings section, converted from its JSON form the same way as the
        /// general section.
        /// </summary>
        [HttpGet("{id}/settings/tags")]
        public async Task<OrganizationTagsSettingsModel> GetTagsSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            var jsonModel = await subscriptionService.GetOrganizationTagsSettingsAsync(sub);
            var model = mc.ToModel(jsonModel);
            return model;
        }
        
        /// <summary>
        /// Reports whether documents must be placed in a folder when created; the value is computed
        /// synchronously from the loaded subscription.
        /// </summary>
        [HttpGet("{id}/settings/require-folder")]
        public async Task<OrganizationRequireFolderSettingsModel> GetRequireFolderSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            var enabled = subscriptionService.CheckRequireFolderOnDocumentCreation(sub);
            
            return new OrganizationRequireFolderSettingsModel
            {
                Enabled = enabled
            };
        }
        
        /// <summary>
        /// Reads the flag straight from the subscription entity, with no service lookup.
        /// </summary>
        [HttpGet("{id}/settings/electronic-signature")]
        public async Task<OrganizationElectronicSignatureSettingsModel> GetElectronicSignatureSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            return new OrganizationElectronicSignatureSettingsModel
            {
                Enabled = sub.ElectronicSignatureEnabled
            };
        }
        
        /// <summary>
        /// Returns both the enabled flag and the session length in minutes, each derived separately
        /// by subscriptionService from the same subscription.
        /// </summary>
        [HttpGet("{id}/settings/cloud-signature-session")]
        public async Task<OrganizationCloudSignatureSessionSettingsModel> GetCloudSignatureSessionSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.OrganizationFullDetails);

            var enabled = subscriptionService.CheckCloudSignatureSessionEnabled(sub);
            var durationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(sub);
            
            return new OrganizationCloudSignatureSessionSettingsModel
            {
                Enabled = enabled,
                DurationMinutes = durationMinutes
            };
        }
        
        /// <summary>
        /// Applies a settings update; the base EditOrganizationSettings check always runs, and a
        /// second, possibly root-scoped check guards timestamper changes.
        /// </summary>
        [HttpPut("{id}/settings")]
        public async Task UpdateSettings(Guid id, UpdateOrganizationSettingsRequest request)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            // The extra check applies only when the request carries timestamper data and the
            // service judges it an explicit change of the enabled state; an unchanged timestamper
            // skips it.
            if (request.Timestamper != null && this.subscriptionService.IsExplicitTimestamperChange(sub, request.Timestamper.Enabled))
            {
                // When DisableSettingsByNonInstanceAdmin is true the permission must hold at the
                // root, so an organization admin can save other settings but not change the
                // timestamper; when false, the organization scope is used again and the check adds
                // nothing.
                await authService.RequirePermissionAsync(User,
                      this.timestamperConfig.Organization.DisableSettingsByNonInstanceAdmin
                    ? SubscriptionSpecifier.Root
                    : new SubscriptionSpecifier(sub.Id),
                    Permissions.EditOrganizationSettings);
            }

            // Runs only after every awaited check above has completed.
            await subscriptionService.UpdateOrganizationSettingsAsync(sub, request);
        }
              
        /// <summary>
        /// Removes the stored mail settings JSON, identified by its storage key; the other
        /// JSON-backed deletes below follow the same pattern with their own keys.
        /// </summary>
        [HttpDelete("{id}/settings/mail")]
        public async Task DeleteMailSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.MailSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Removes the printer-friendly settings JSON for the organization.
        /// </summary>
        [HttpDelete("{id}/settings/printer-friendly")]
        public async Task DeletePrinterFriendlySettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.PrinterFriendlySettingsJsonStorageId);
        }
        
        /// <summary>
        /// Removes the reminder settings JSON for the organization.
        /// </summary>
        [HttpDelete("{id}/settings/reminder")]
        public async Task DeleteReminderSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.ReminderSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Removes the signature image settings JSON for the organization.
        /// </summary>
        [HttpDelete("{id}/settings/signature-image")]
        public async Task DeleteSignatureImageSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.SignatureImageSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Resets timestamper settings through the update method with a null value and a true flag
        /// rather than deleting a JSON entry.
        /// </summary>
        [HttpDelete("{id}/settings/timestamper")]
        public async Task DeleteTimestamperSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            // Unlike UpdateSettings, this always uses the config-selected scope, with no
            // explicit-change test, so with the flag on only root-level holders can reset the
            // timestamper.
            await authService.RequirePermissionAsync(User,
                  this.timestamperConfig.Organization.DisableSettingsByNonInstanceAdmin
                ? SubscriptionSpecifier.Root
                : new SubscriptionSpecifier(sub.Id),
                Permissions.EditOrganizationSettings);

            await subscriptionService.UpdateOrganizationTimestamperSettingsAsync(sub, null, true);
        }
        
        /// <summary>
        /// Resets electronic signature settings through its update method with null and true, like
        /// the timestamper reset.
        /// </summary>
        [HttpDelete("{id}/settings/electronic-signature")]
        public async Task DeleteElectronicSignatureSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.UpdateOrganizationElectronicSignatureSettingsAsync(sub, null, true);
        }
        
        /// <summary>
        /// Removes the general settings JSON, the same section GetGeneralSettings reads.
        /// </summary>
        [HttpDelete("{id}/settings/general")]
        public async Task DeleteGeneralSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.OrganizationGeneralSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Removes the tags settings JSON, the same section GetTagsSettings reads.
        /// </summary>
        [HttpDelete("{id}/settings/tags")]
        public async Task DeleteTagsSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.OrganizationTagsSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Resets the require-folder setting through its update method rather than a JSON delete.
        /// </summary>
        [HttpDelete("{id}/settings/require-folder")]
        public async Task DeleteRequireFolderSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.UpdateOrganizationRequireFolderSettingsAsync(sub, null, true);
        }
        
        /// <summary>
        /// Removes the validation stamp settings JSON for the organization.
        /// </summary>
        [HttpDelete("{id}/settings/validation-stamp")]
        public async Task DeleteValidationStampSettings(Guid id)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationSettings);

            await subscriptionService.DeleteJsonSettingAsync(sub, Settings.ValidationStampSettingsJsonStorageId);
        }
        
        /// <summary>
        /// Authorized by access ticket; the id goes straight to the service, which loads the logo,
        /// and no subscription is fetched here.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/printer-friendly-logo")]
        public async Task<IActionResult> GetPrinterFriendlyLogo(Guid id)
        {
            var (bytes, fileName) = await subscriptionService.GetPrinterFriendlyLogoAsync(id);
            return this.File(bytes, fileName);
        }
        
        /// <summary>
        /// Same flow as the printer-friendly logo, for the validation stamp logo.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/validation-stamp-logo")]
        public async Task<IActionResult> GetValidationStampLogo(Guid id)
        {
            var (bytes, fileName) = await subscriptionService.GetValidationStampLogoAsync(id);
            return this.File(bytes, fileName);
        }

        /// <summary>
        /// Creates an organization; both checks target the root subscription because no
        /// organization exists yet.
        /// </summary>
        [HttpPost]
        [RequireParentIntegrationDisabled(true)]
        public async Task<OrganizationInfoModel> Post(OrganizationPostRequest request)
        {
            // In a closed access-control setup, creating also requires listing organizations at
            // the root; when IsOpen is true only CreateOrganization is checked.
            if (!accessControlConfig.IsOpen)
                await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.ListOrganizations);

            await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.CreateOrganization);

            // The creating agent's id is passed so the service can tie the new organization to its
            // creator.
            var org = await subscriptionService.CreateAsync(request, BusinessService.UserAgent().Id);

            return mc.ToOrganizationModel(org);
        }

        /// <summary>
        /// Adds a user to the organization or updates an existing one from the request.
        /// </summary>
        [HttpPost("{id}/users")]
        [RequireParentIntegrationDisabled(true)]
        public async Task<OrganizationUserModel> PostUser(Guid id, [FromBody] OrganizationUserPostRequest request)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationUsers);

            // The requested name is captured before the call because the returned user may be an
            // existing record whose stored name differs.
            var userName = request.Name;
            var user = await subscriptionAccessService.CreateOrUpdateUserAsync(sub, request);

            // The third argument is true when the names differ; for example, a request naming
            // "Ana" that matches an existing user named "Ana Lima" yields true.
            return this.mc.ToOrganizationUser(user, id, userName != user.Name);
        }

        /// <summary>
        /// Id-less variant that targets the application's organization and reuses the id overload.
        /// </summary>
        [DocumentedApi]
        [HttpPost("users")]
        [RequireParentIntegrationDisabled(true)]
        public Task<OrganizationUserModel> PostUser([FromBody] OrganizationUserPostRequest request) =>
            this.PostUser(this.businessService.ApplicationSubscriptionId(), request);

        
        /// <summary>
        /// Sends the welcome notification to one user of the organization, under the same
        /// EditOrganizationUsers permission used to add users.
        /// </summary>
        [HttpPost("{id}/users/{userId}/welcome-notifications")]
        public async Task SendWelcomeNotification(Guid id, Guid userId)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationUsers);

            await subscriptionAccessService.SendWelcomeNotificationAsync(sub, userId);
        }
        
        /// <summary>
        /// Renames the organization and sets its identifier.
        /// </summary>
        [HttpPut("{id}")]
        [RequireParentIntegrationDisabled(true)]
        public async Task Put(Guid id, [FromBody] OrganizationPostRequest request)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(id);
            
            // With DisableOrganizationRenameByNonInstanceAdmin on, EditOrganization must hold at
            // the root; otherwise holding it on this organization is enough.
            await authService.RequirePermissionAsync(User, 
                appGeneralConfig.DisableOrganizationRenameByNonInstanceAdmin
                    ? SubscriptionSpecifier.Root
                    : new SubscriptionSpecifier(sub.Id),
                Permissions.EditOrganization);

            await subscriptionService.UpdateAsync(sub, request.Name, request.Identifier);
        }

        /// <summary>
        /// Adds a webhook and returns the saved settings; every webhook write below requires
        /// EditOrganizationIntegration on the organization.
        /// </summary>
        [HttpPost("{orgId}/webhooks")]
        public async Task<WebhookSettingsModel> AddWebhook(Guid orgId, [FromBody] WebhookSettingsData request)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(orgId);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationIntegration);

            var model = await webhookService.AddWebhookAsync(sub, request);

            return model;
        }

        /// <summary>
        /// Deletes one webhook of the organization, identified by webhookId.
        /// </summary>
        [HttpDelete("{orgId}/webhooks/{webhookId}")]
        public async Task DeleteWebhook(Guid orgId, Guid webhookId)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(orgId);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationIntegration);

            await webhookService.DeleteWebhookAsync(sub, webhookId);
        }

        /// <summary>
        /// Replaces the settings of one existing webhook with the request body.
        /// </summary>
        [HttpPut("{orgId}/webhooks/{webhookId}")]
        public async Task UpdateWebhook(Guid orgId, Guid webhookId, [FromBody] WebhookSettingsData request)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(orgId);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditOrganizationIntegration);

            await webhookService.UpdateWebhookAsync(sub, webhookId, request);
        }
                
        /// <summary>
        /// Deletes an organization named in the request body rather than the route, so the id is
        /// read from request.OrganizationId.
        /// </summary>
        [HttpPost("delete")]
        [RequireParentIntegrationDisabled(true)]
        public async Task Delete(OrganizationDeleteRequest request)
        {
            // Same closed-setup gate as Post: without open access control, listing organizations
            // at the root is also required.
            if (!accessControlConfig.IsOpen)
                await authService.RequirePermissionAsync(User, SubscriptionSpecifier.Root, Permissions.ListOrganizations);

            // Loaded with the same repository method GetDetails uses, rather than SelectByIdAsync.
            var sub = await subscriptionRepository.SelectSubscriptionByIdWithInvoicesOrNotAsync(request.OrganizationId);

            await authService.RequirePermissionAsync(User, sub, Permissions.DeleteOrganization);

            // The current principal is passed along so the service receives the caller's identity
            // with the request.
            await subscriptionService.DeleteAsync(sub, request, User);
        }

        /// <summary>
        /// Removes a user's access; the permission is checked on a specifier built from the route
        /// id, so no subscription is loaded first.
        /// </summary>
        [HttpDelete("{id}/users/{userId}")]
        [RequireParentIntegrationDisabled(true)]
        public async Task DeleteUser(Guid id, Guid userId)
        {
            await authService.RequirePermissionAsync(User, new SubscriptionSpecifier(id), Permissions.EditOrganizationUsers);

            await subscriptionAccessService.DeleteAsync(id, userId);
        }

        /// <summary>
        /// Id-less variant for the application's organization, delegating to the id overload.
        /// </summary>
        [DocumentedApi]
        [HttpDelete("users/{userId}")]
        [RequireParentIntegrationDisabled(true)]
        public async Task DeleteUser(Guid userId) =>
            await this.DeleteUser(this.businessService.ApplicationSubscriptionId(), userId);

        /// <summary>
        /// Each payment action has two routes; the personal/ route binds no id, so id is null and
        /// GetOrInferOrganizationAsync decides which organization is meant.
        /// </summary>
        [HttpGet("personal/payment-methods")]
        [HttpGet("{id}/payment-methods")]
        public async Task<PaymentMethodsResponse> GetPaymentMethods(Guid? id)
        {
            // Billing availability is checked before any lookup, so no payment action reaches the
            // database when billing is off.
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.ViewPaymentMethods);

            // Loads the organization's gateway customer together with its credit cards, which mc
            // turns into the payment methods response.
            var gwCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithCreditcardsAsync(sub.Id);

            return mc.ToModel(gwCustomer);
        }       
        
        /// <summary>
        /// Returns the default payment method, resolved by the gateway customer service from the
        /// organization id.
        /// </summary>
        [HttpGet("personal/payment-methods/default")]
        [HttpGet("{id}/payment-methods/default")]
        public async Task<PaymentMethodModel> GetDefaultPaymentMethod(Guid? id)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.ViewPaymentMethods);

            return await gatewayCustomerService.GetDefaultPaymentMethodForSubscriptionAsync(sub.Id);
        }

        /// <summary>
        /// Creates a credit card for the organization; editing payment methods needs
        /// EditPaymentMethods rather than the view permission.
        /// </summary>
        [HttpPost("personal/creditcards")]
        [HttpPost("{id}/creditcards")]
        public async Task<CreditcardModel> CreateCreditcard(Guid? id, CreditcardCreateRequest request)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditPaymentMethods);

            var creditcard = await gatewayCustomerService.CreateCreditcardAsync(sub, request);

            // SetAsDefault from the request is passed to the converter so the returned model
            // carries the requested default state.
            return mc.ToModel(creditcard, request.SetAsDefault);
        }

        /// <summary>
        /// Removes a credit card; creditcardId selects the card within the resolved organization.
        /// </summary>
        [HttpDelete("personal/creditcards/{creditcardId}")]
        [HttpDelete("{id}/creditcards/{creditcardId}")]
        public async Task RemoveCreditcard(Guid? id, Guid creditcardId)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditPaymentMethods);

            await gatewayCustomerService.RemoveCreditcardAsync(sub, creditcardId);
        }

        /// <summary>
        /// Changes which payment method is the default for the organization.
        /// </summary>
        [HttpPut("personal/payment-methods/default")]
        [HttpPut("{id}/payment-methods/default")]
        public async Task UpdateDefaultPaymentMethod(Guid? id, UpdateDefaultPaymentMethodRequest request)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.EditPaymentMethods);

            await gatewayCustomerService.UpdateDefaultPaymentMethodAsync(sub, request);
        }

        /// <summary>
        /// Checks the organization's gateway customer record through the gateway customer service
        /// and returns the result.
        /// </summary>
        [HttpGet("personal/customer-validation")]
        [HttpGet("{id}/customer-validation")]
        public async Task<GatewayCustomerValidateModel> ValidateCustomer(Guid? id)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();

            var sub = await subscriptionService.GetOrInferOrganizationAsync(id);

            await authService.RequirePermissionAsync(User, sub, Permissions.ViewPaymentMethods);

            return await gatewayCustomerService.ValidateGatewayCustomerAsync(sub);
        }        
        
        /// <summary>
        /// With an id and no user fallback, only the organization's image is returned; in every
        /// other case the default lookup runs with the current agent, if any, and the optional id.
        /// </summary>
        [HttpGet("personal/signature-image")]
        [HttpGet("{id}/signature-image")]
        public async Task<SignatureImageModel> GetDefaultSignatureImage(Guid? id, bool returnUserImageIfNotFound)
        {
            if (id != null && !returnUserImageIfNotFound)
            {
                return await signatureImageService.GetSubscriptionSignatureImageModelAsync(id);
            }

            return await signatureImageService.GetDefaultSignatureImageModelAsync(businessService.UserAgentIfAny(), id);
        }

        /// <summary>
        /// Streams the organization's signature image file, authorized by access ticket like the
        /// logo endpoints.
        /// </summary>
        [AuthorizeByAccessTicket]
        [HttpGet("{id}/signature-image-file")]
        public async Task<IActionResult> GetSignatureImage(Guid id)
        {
            var (bytes, fileName) = await subscriptionService.GetSignatureImageAsync(id);
            return this.File(bytes, fileName);
        }

        /// <summary>
        /// Marked AllowAnonymous, so it answers without an authenticated user; the service decides
        /// the flag from the id alone.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("{id}/visual-representation-enabled")]
        public async Task<bool> GetVisualRepresentationEnabled(Guid? id)
        {
            return await subscriptionService.GetVisualRepresentationEnabledAsync(id);
        }

        /// <summary>
        /// Permission is enforced by the attribute, not by an in-body check; the body only passes
        /// the organization id and the user id list to the access service.
        /// </summary>
        [RequirePermission(Permissions.EditOrganizationUsers, true)]
        [HttpPost("{subId}/users/access")]
        public async Task UpdateUserFolderAccesses(Guid subId, [FromBody] List<Guid> usersIds)
        {
            await subscriptionAccessService.UpdateSubscriptionAccessAsync(subId, usersIds);
        }
    }
}
