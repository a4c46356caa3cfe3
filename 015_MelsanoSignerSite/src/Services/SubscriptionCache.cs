/*
 * Binds the engine's generic subscription cache to this site's repository, database context,
 * entity, authorization, event, entity-type and role types. It adds no behaviour of its own.
 */
using System;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;


namespace Melsano.Signer.Site.Services
{
    /// <inheritdoc cref="Spa.Engine.Services.EngineSubscriptionCache{TEntitiesRepository,TDbContext,TSubscriptionEntity,TAgentEntity,TUserEntity,TApplicationEntity,TSubscriptionAccessEntity,TApplicationKeyEntity,TAuthorizationData,TRootAuthorizationData,TEventTypes,TEntityTypes,TRoles,TRootRoles}"/>
    public class SubscriptionCache : Spa.Engine.Services.EngineSubscriptionCache<Business.Repositories.EntitiesRepository, AppDbContext, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData, RootAuthorizationData, EventTypes, EntityTypes, Roles, RootRoles>
    {
        /// <summary>
        /// Hands the service provider straight to the base cache; nothing is resolved here.
        /// </summary>
        public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }
}
