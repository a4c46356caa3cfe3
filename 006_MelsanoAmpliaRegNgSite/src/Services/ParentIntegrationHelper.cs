/*
 * Closes the engine's generic parent-integration helper over this site's repository, database
 * context, subscription, user, application, role, permission and error types, so dependency
 * injection can hand out one concrete class. It adds no behaviour of its own. All
 * parent-integration work happens in the base, which receives the six dependencies below
 * unchanged.
 */
using Grant.Id.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.ParentIntegration;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Binds the engine's parent-integration helper to this site's entity, model and role types.
/// </summary>
public class ParentIntegrationHelper : EngineParentIntegrationHelper<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache,
	Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData, RootAuthorizationData,
	SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions>
{
	/// <summary>
	/// Every parameter is passed straight to the base constructor in the same order.
	/// </summary>
	public ParentIntegrationHelper(IOptions<ParentConfig> configuration,
		IOptions<GeneralConfig> generalConfig,
		IGrantIdSubscription grantIdSubscription,
		SubscriptionCache subscriptionCache,
		IServiceProvider serviceProvider,
		RoleAuthorizationService roleAuthorizationService)
		: base(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService)
	{
	}
}
