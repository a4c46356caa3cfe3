/*
 * Adapts the engine's subscription cache to this site's entity types. List fills in parent links
 * that are missing on the cached objects: a registration authority gets its certification
 * authority and a service place gets its registration authority. Each parent is looked up by id in
 * the cache's own dictionary, and the cached objects are changed in place. Get returns a cached
 * subscription or falls back to a blocking load.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Services;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class SubscriptionCache :
        EngineSubscriptionCache<
            EntitiesRepository,
            AppDbContext,
            Subscription,
            Agent,
            User,
            Application,
            SubscriptionAccess,
            ApplicationKey,
            AuthorizationData,
            RootAuthorizationData,
            EventTypes,
            EntityTypes,
            Roles,
            RootRoles>
    {
        public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider) { }

        public override IReadOnlyList<Subscription> List()
        {
            var list = base.List();

            foreach (var subscription in list)
            {
                // Only a null link is filled, so objects already linked are left untouched on
                // later calls.
                if (subscription is RegistrationAuthority registrationAuthority && registrationAuthority.CertificationAuthority == null)
                {
                    // If the parent id is not cached, or the cached item has another type (the
                    // `as` then gives null), the link stays null and the next List call tries
                    // again.
                    if (base.Cache.SubscriptionDictionary.TryGetValue(registrationAuthority.CertificationAuthorityId, out var certificationAuthority))
                    {
                        registrationAuthority.CertificationAuthority = certificationAuthority as CertificationAuthority;
                    }
                }

                // Works the same way one level down, linking a service place to its registration
                // authority.
                if (subscription is ServicePlace servicePlace && servicePlace.RegistrationAuthority == null)
                {
                    if (base.Cache.SubscriptionDictionary.TryGetValue(servicePlace.RegistrationAuthorityId, out var parentAuthority))
                    {
                        servicePlace.RegistrationAuthority = parentAuthority as RegistrationAuthority;
                    }
                }
            }

            return list;
        }

        public Subscription Get(Guid id)
        {
            if (TryGet(id, out var item))
                return item;

            // Task.Run moves the async load off the caller's context and the caller blocks until
            // it ends. GetResult rethrows a failure as is, not wrapped in an AggregateException.
            return System.Threading.Tasks.Task.Run(() => GetAsync(id)).GetAwaiter().GetResult();
        }
    }
}
