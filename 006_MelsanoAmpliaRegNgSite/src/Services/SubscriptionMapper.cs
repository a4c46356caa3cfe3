/*
 * Decides which subscription a resource belongs to. Entities implementing IEntity report their own
 * specifier, and any other resource is handed to the engine's base mapping.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class SubscriptionMapper : 
        EngineSubscriptionMapper<
            Subscription,
            Agent,
            Application,
            SubscriptionAccess,
            ApplicationKey,
            AuthorizationData,
            RootAuthorizationData,
            EntityTypes,
            Roles,
            RootRoles>
    {
        public override SubscriptionSpecifier? GetSpecifier(object resource)
        {
            // The type test also matches nulls as non-entities, so a null resource goes to the
            // base implementation.
            if(!(resource is IEntity entity))
                return base.GetSpecifier(resource);            

            return entity.SubscriptionSpecifier;
        }
    }
}
