/*
 * Serves the invite HTTP API under api/invites: each action hands the real work to the business
 * service and turns the returned invite entities into API models through the model converter. The
 * class attributes put an authorization policy and a parent-integration attribute on every action.
 * Listing and creation are guarded by permission attributes alone. The actions that take an id
 * first load the invite, then check the caller's permission against that invite (or, for Fulfill,
 * its subscription) through the authorization service, and only then act. Creation always returns
 * the new invite and its claim code, and reports whether the invite email went out in the same
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Controllers
{
    /// <summary>
    /// See documentation in <see cref="IBusinessService"/>.
    /// </summary>
    [Route("api/invites")]
    [Authorize(Policy = "HasBasicPermissions")]
    [RequireParentIntegrationDisabled(true)]
    public class InvitesController<
        TBusinessService,
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TModelConverter,
        TParentIntegrationHelper,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionData,
        TSubscriptionModel,
        TUserData,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions,
        TBlobStorageFolders>
        : EngineBusinessController<
            TBusinessService,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TBusinessService : class, IBusinessService<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TEntitiesRepository : EngineEntitiesRepository<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TAppDbContext : EngineDbContext<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TRoleAuthorizationService : EngineRoleAuthorizationService<
            TSubscriptionMapper,
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscriptionMapper : EngineSubscriptionMapper<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TSubscriptionCache : EngineSubscriptionCache<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TModelConverter : EngineModelConverter<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TParentIntegrationHelper : EngineParentIntegrationHelper<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>
        where TUser : class, TAgent, IUser<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<
            TSubscription,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<
            TSubscription,
            TRoles>, new()
        where TApplicationKey : EngineApplicationKey<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()
        where TSubscriptionData : class
        where TSubscriptionModel : EngineSubscriptionModel, new()
        where TUserData : EngineUserData<
            TAuthorizationData,
            TRootAuthorizationData,
            TRoles,
            TRootRoles>
        where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        // Used by the actions that take an id, where the permission check can only run after the
        // invite has been loaded, because the loaded invite (or its subscription id) is the
        // resource being checked.
        private readonly IAuthorizationService auth;

        // Written to only when sending the invite email fails during Post, so that the failure is
        // recorded even though the request itself still succeeds.
        private readonly ILogger<InvitesController<
            TBusinessService,
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TModelConverter,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions,
            TBlobStorageFolders>> logger;

        // Its Enabled flag decides whether Post tries to send the invite email at all. ResendEmail
        // does not look at it.
        private readonly EmailConfig emailConfig;
        // Converts invite entities into InviteModel instances for every action that returns an
        // invite.
        private readonly TModelConverter modelConverter;

        public InvitesController(
            TBusinessService businessService,
            IAuthorizationService auth,
            ILogger<InvitesController<
                TBusinessService,
                TEntitiesRepository,
                TAppDbContext,
                TRoleAuthorizationService,
                TSubscriptionMapper,
                TSubscriptionCache,
                TModelConverter,
                TParentIntegrationHelper,
                TSubscription,
                TAgent,
                TUser,
                TApplication,
                TSubscriptionAccess,
                TApplicationKey,
                TSubscriptionData,
                TSubscriptionModel,
                TUserData,
                TUserModel,
                TAuthorizationData,
                TRootAuthorizationData,
                TSubscriptionAccessModel,
                TSubscriptionAccessDetailedModel,
                TEventTypes,
                TEntityTypes,
                TErrorCodes,
                TRoles,
                TRootRoles,
                TPermissions,
                TBlobStorageFolders>> logger,
            IOptions<EmailConfig> emailConfigAccessor,
            TModelConverter modelConverter)
            : base(businessService)
        {
            this.auth = auth;
            this.logger = logger;
            // The options value is read once here, and the controller keeps this snapshot for the
            // life of the instance.
            this.emailConfig = emailConfigAccessor.Value;
            this.modelConverter = modelConverter;
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet]
        [RequirePermission(CommonPermissions.ManageInvites, false)]
        public async Task<IEnumerable<InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>>> List()
        {
            // The ManageInvites permission attribute has already been checked before this runs.
            // Select is deferred, so each invite is converted only when the result is enumerated
            // during serialization.
            var invites = await BusinessService.GetInvitesAsync();
            return invites.Select(i => modelConverter.ToModel(i));
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [RequirePermission(CommonPermissions.View, false)]
        [HttpPost]
        public async Task<CreateInviteResponse<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>> Post([FromBody] CreateInviteRequest<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> request)
        {
            // The invite is stored before any email is attempted, so the email steps below cannot
            // undo its creation. The claim code is taken from the returned entity with a
            // null-forgiving operator, so this code relies on CreateInviteAsync having set it.
            var newInvite = await BusinessService.CreateInviteAsync(request);

            var response = new CreateInviteResponse<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>()
            {
                Invite = modelConverter.ToModel(newInvite),
                ClaimCode = newInvite.ClaimCode!
            };

            // With email disabled, no send is tried. The response still carries the invite and its
            // claim code, marked as not sent, with EmailSendingDisabled as the reason.
            if (!emailConfig.Enabled)
            {
                response.EmailSent = false;
                response.SendFailReason = InviteSendFailResons.EmailSendingDisabled;
            }
            else
            {
                // Any exception from sending is caught, so a failed email never turns the request
                // into an error after the invite already exists. The caller sees the failure only
                // through EmailSent being false and the ErrorSendingEmail reason.
                try
                {
                    await BusinessService.SendInviteAsync(newInvite);
                    response.EmailSent = true;
                }
                catch (Exception e)
                {
                    // The exception is logged with its details here because the response keeps
                    // only the fail reason, not the error itself.
                    logger.LogError(e, "Error sending invite email");
                    response.EmailSent = false;
                    response.SendFailReason = InviteSendFailResons.ErrorSendingEmail;
                }
            }

            return response;
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>> Get(Guid id)
        {
            // The invite is loaded before the check because the check needs the invite itself as
            // the resource. This action requires ManageInvites, while the other actions that take
            // an id ask for View.
            var invite = await BusinessService.GetInviteAsync(id);
            // TransformEnum converts the shared CommonPermissions value into the application's own
            // TPermissions type, which the authorization call expects.
            await auth.RequirePermissionAsync(User, invite, CommonPermissions.ManageInvites.TransformEnum<CommonPermissions, TPermissions>());
            return modelConverter.ToModel(invite);
        }
    
        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpPost("{id}/email")]
        public async Task ResendEmail(Guid id)
        {
            // Unlike Post, this path neither looks at the email configuration nor catches send
            // errors, so any exception from SendInviteAsync reaches the caller.
            var invite = await BusinessService.GetInviteAsync(id);
            await auth.RequirePermissionAsync(User, invite, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
            await BusinessService.SendInviteAsync(invite);
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpGet("{id}/claim-code")]
        public async Task<ActionResult> GetClaimCode(Guid id)
        {
            // This returns only the invite's claim code, serialized as a JSON value, to a caller
            // with View permission on that invite.
            var invite = await BusinessService.GetInviteAsync(id);
            await auth.RequirePermissionAsync(User, invite, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
            return Json(invite.ClaimCode);
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>> Put(Guid id, [FromBody] InviteData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data)
        {
            // The update is applied to the entity instance loaded here, and that same instance is
            // converted for the response. The returned model therefore shows whatever
            // UpdateInviteAsync changed on it.
            var invite = await BusinessService.GetInviteAsync(id);
            await auth.RequirePermissionAsync(User, invite, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
            await BusinessService.UpdateInviteAsync(invite, data);
            return modelConverter.ToModel(invite);
        }
        
        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task Delete(Guid id)
        {
            // The invite is loaded and the permission checked before deletion, so a caller without
            // View on the invite never reaches the delete. No body is returned.
            var invite = await BusinessService.GetInviteAsync(id);
            await auth.RequirePermissionAsync(User, invite, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
            await BusinessService.DeleteInviteAsync(invite);
        }

        /// <summary>
        /// See <see cref="IBusinessService"/> for documentation on the behavior of this method.
        /// </summary>
        [HttpPost("{id}/fulfill")]
        public async Task Fulfill(Guid id, [FromBody] FulfillInviteRequest request)
        {
            // Permission is checked against the invite's subscription id rather than the invite
            // entity, unlike the other actions that take an id.
            var invite = await BusinessService.GetInviteAsync(id);
            await auth.RequirePermissionAsync(User, invite.SubscriptionId, CommonPermissions.View.TransformEnum<CommonPermissions, TPermissions>());
            // The agent named by request.UserId is looked up after the permission check has
            // passed.
            var agent = await BusinessService.GetAgentAsync(request.UserId);

            // Only user agents can fulfill an invite. Applications and any other agent type are
            // rejected here, before any fulfillment is attempted.
            if (agent.Type != AgentTypes.User)
            {
                // The shared InvalidModel code is mapped into the application's TErrorCodes type
                // so the exception carries the type this controller reports.
                throw new ApiException<TErrorCodes>(CommonErrorCodes.InvalidModel.TransformEnum<CommonErrorCodes, TErrorCodes>(), $"The agent {request.UserId} is not a user");
            }

            // The agent is cast to TUser and then back to TAgent, the type FulfillInviteAsync
            // takes. The TUser cast throws if the agent object is not a TUser. The request's
            // DeleteInvite flag is passed on unchanged.
            await BusinessService.FulfillInviteAsync(invite, (TAgent)(TUser)agent, request.DeleteInvite);
        }
    }
}
