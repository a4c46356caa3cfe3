/*
 * Subscription cache specialised for this site's entity types. It delegates everything to the
 * engine base class except List, which leaves out personal subscriptions. Other lookups, such as
 * GetAsync, are inherited unchanged and are not filtered.
 */
using Melsano.Amplia.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.Amplia.Site.Services
{
    public class SubscriptionCache : EngineSubscriptionCache<EntitiesRepository, AppDbContext,
        Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData,
        EventTypes, EntityTypes, Roles, RootRoles>
    {
        public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        public override List<Subscription> List() => base.List().Where(s => !s.IsPersonal).ToList();
    }
}
