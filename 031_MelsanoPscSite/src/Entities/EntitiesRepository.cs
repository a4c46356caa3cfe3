/*
 * Closes the engine's entities repository over AppDbContext and the site's entity, authorization
 * and role types.
 */
using Microsoft.Extensions.Options;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Psc.Site.Entities;

public class EntitiesRepository : EngineEntitiesRepository<AppDbContext,
    Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
{
    /// <summary>
    /// The repository adds no behaviour of its own. It passes the context and the parent
    /// configuration to the engine base.
    /// </summary>
    public EntitiesRepository(AppDbContext dbContext, IOptions<ParentConfig> parentConfig)
        : base(dbContext, parentConfig)
    {
    }
}
