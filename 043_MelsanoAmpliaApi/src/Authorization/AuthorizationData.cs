using Melsano.Amplia.Api.Subscriptions;
using Melsano.Spa.Api.Authorization;
using System.Security.Principal;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.Authorization
{
    #region Authorization data
    /// <summary>
    /// Authorization data returned by GET/auth/engine
    /// </summary>
    /// <remarks>
    /// This response is meant to be used to display the roles of the current user on the UI
    /// and to offer (or not) the other subscriptions to which the user has access.
    /// </remarks>
    public class AuthorizationData : EngineAuthorizationData<Roles>
    {
    }
    #endregion

    #region Root authorization data

    /// <summary>
    /// Closes the root generic base over RootRoles instead of Roles and adds no members of its own.
    /// </summary>
    public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles> { }

    #endregion

    #region Subscription Access
    /// <summary>
    /// Access summary for a subscription
    /// </summary>
    public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles>
    {
    }

    /// <summary>
    /// Detailed access model containing subscription metadata (used for SA operations)
    /// </summary>
    public class SubscriptionAccessDetailedModel : 
        SubscriptionAccessModel, 
        ISubscriptionAccessDetailedModel<SubscriptionModel>
    {
        /// <summary>
        /// Detailed subscription metadata
        /// </summary>
        public SubscriptionModel Subscription { get; set; }
    }

    #endregion
}
