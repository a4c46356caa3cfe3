/*
 * Fixes the generic engine agent base to this site's subscription, access, entity-type and role
 * types; only subclasses can construct it.
 */
using Melsano.AmpliaRegNg.Api;

namespace Melsano.AmpliaRegNg.Site.Entities {
    public abstract class Agent : Melsano.Spa.Engine.Entities.Agent<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles> {

        // =======================================
        // Protected constructors
        // =======================================
        #region Constructors

        protected Agent() { }

        #endregion Constructors
    }
}
