/*
 * Exposes per-request data read from the current HTTP context: the calling agent and the
 * subscription named by the request. The Ensure methods throw ApiException with an error code when
 * the subscription is missing or is the root one. GetSubscriptionAsync runs those checks before
 * looking the normal subscription id up in SubscriptionCache.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services {

    public class RequestContext {

        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly SubscriptionCache subscriptionCache;

        public RequestContext(IHttpContextAccessor httpContextAccessor, SubscriptionCache subscriptionCache) {
            this.httpContextAccessor = httpContextAccessor;
            this.subscriptionCache = subscriptionCache;
        }

        /// <summary>
        /// Yields null when there is no current HttpContext.
        /// </summary>
        public Agent Agent => httpContextAccessor.HttpContext?.GetAgent<Agent>();

        public SubscriptionSpecifier? RequestSubscription => httpContextAccessor.HttpContext.GetRequestSubscription();

        public void EnsureSubscriptionSpecified() {
            if (!RequestSubscription.HasValue) throw new ApiException(ErrorCodes.SUBSCRIPTION_IS_MANDATORY, "You must specify a subscription", null, null);
        }

        public void EnsureNormalSubscriptionSpecified() {
            // The presence check must come first so that RequestSubscription.Value below cannot
            // fail on an empty value.
            EnsureSubscriptionSpecified();
            if (RequestSubscription.Value.IsRoot) throw new ApiException(ErrorCodes.CANNOT_SPECIFY_ROOT_SUBSCRIPTION, "You cannot specify the root subscription", null, null);
        }

        public async Task<Subscription> GetSubscriptionAsync() {
            EnsureNormalSubscriptionSpecified();
            return await subscriptionCache.GetAsync(RequestSubscription.Value.NormalSubscriptionId);
        }

        public User GetUserAgent() {
            // The cast on the next line relies on this type check passing.
            if (Agent.Type != Spa.Api.AgentTypes.User) throw new ApiException(ErrorCodes.OPERATION_CAN_ONLY_BE_PERFORMED_BY_USERS, "This operation can only be performed by users", null, null);
            return (User)Agent;
        }
    }
}
