/*
 * Base class for the site's API controllers. It binds the engine's generic business controller to
 * the signer's concrete entity, model, role and permission types and passes a BusinessService up
 * to it. It adds two helpers for subclasses: the caller's remote IP as text, and a subscription
 * permission check that forwards the current User.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Controllers;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Melsano.Signer.Site.Controllers
{
    public abstract class BusinessController : EngineBusinessController<BusinessService,
                Subscription,
                Agent,
                User,
                Application,
                SubscriptionAccess,
                ApplicationKey,
                SubscriptionData,
                SubscriptionModel,
                UserData,
                UserModel,
                AuthorizationData,
                RootAuthorizationData,
                SubscriptionAccessModel,
                SubscriptionAccessDetailedModel,
                EventTypes,
                EntityTypes,
                Roles,
                RootRoles,
                Permissions>
    {
        /// <summary>
        /// The null-conditional makes this null instead of throwing when the connection has no
        /// remote address.
        /// </summary>
        protected string RemoteIpAddress => HttpContext.Connection.RemoteIpAddress?.ToString();
        public BusinessController(BusinessService businessService) : base(businessService)
        {
        }

        /// <summary>
        /// Subclasses pass only the subscription id and permission; the current User is added here.
        /// The Guid the business service resolves is returned as is.
        /// </summary>
        protected System.Threading.Tasks.Task<Guid> ValidatePermissionForSubscriptionAsync(Guid? subscriptionId, Melsano.Signer.Api.Permissions permission)
        {
            return BusinessService.ValidatePermissionForSubscriptionAsync(subscriptionId, User, permission);
        }
    }
}
