/*
 * Runs after authentication to turn the authenticated principal into an engine agent and a chosen
 * subscription for the rest of the request. It first parses and checks the X-Subscription header.
 * It then resolves the agent from an AppId or AgentId claim, an OIDC "sub" claim or an
 * "application_id" claim, optionally through a short-lived memory cache. A found agent is stored
 * on the context, and its subscription accesses are written onto the principal as role, root-role
 * and lock claims. Those claims drive the subscription choice before the next middleware runs, so
 * the agent step must come first.
 */
using System.Security.Claims;
using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Authentication;

public class EnginePostAuthenticationMiddleware<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions> : IPostAuthenticationMiddleware
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<
        TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, 
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, 
        TSubscriptionModel, TUserModel, 
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, 
        TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions
    >
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : Api.Users.EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : Api.Users.EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()

{
    // Prefixes every memory cache key used here, so agent, user and application lookups get
    // separate entries.
    private const string CacheKeyPrefix = "PostAuthenticationMiddleware";

    protected readonly TEntitiesRepository EntitiesRepository;
    protected readonly ILogger Logger;
    protected readonly TParentIntegrationHelper ParentIntegrationHelper;
    protected readonly TBusinessService BusinessService;
    protected readonly IOptions<MelsanoSpaOptions> SpaOptions;
    protected readonly IOptions<GeneralConfig> GeneralConfig;
    protected readonly IMemoryCache MemoryCache;
    // In this class it is used only to check that a subscription id from the header exists.
    protected readonly EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> subscriptionCache;

	public EnginePostAuthenticationMiddleware(
        TEntitiesRepository entitiesRepository,
        ILogger logger,
        TParentIntegrationHelper parentIntegrationHelper,
        TBusinessService businessService,
        IOptions<MelsanoSpaOptions> spaOptions,
        IOptions<GeneralConfig> generalConfig,
        IMemoryCache memoryCache,
        EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> subscriptionCache)
    {
        EntitiesRepository = entitiesRepository;
        Logger = logger;
        ParentIntegrationHelper = parentIntegrationHelper;
        BusinessService = businessService;
        SpaOptions = spaOptions;
        GeneralConfig = generalConfig;
        MemoryCache = memoryCache;
        this.subscriptionCache = subscriptionCache;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        // AppId is the claim set by the AppToken handler, while "sub" and "application_id" are
        // read by their raw claim names.
        var appIdStr = context.User.FindFirst(Claims.AppId)?.Value;
        var agentIdStr = context.User.FindFirst(Claims.AgentId)?.Value;
        var oidcSubject = context.User.FindFirst("sub")?.Value;
        var grantIdAppId = context.User.FindFirst("application_id")?.Value;

        // Only the first X-Subscription value is used when the header repeats.
        var subFilterStr = context.Request.Headers["X-Subscription"].FirstOrDefault();

        if (Logger.IsEnabled(LogLevel.Trace))
        {
            Logger.LogTrace(
                "AppIdStr: {AppIdStr}\r\nAgentId: {AgentId}\r\nOidcSubject: {OidcSubject}\r\ngrantIdAppId: {GrantIdAppId}\r\nSubFilterStr: {SubFilterStr}",
                appIdStr,
                agentIdStr,
                oidcSubject,
                grantIdAppId,
                subFilterStr);
        }

        Guid? subscriptionHeader = parseSubscriptionHeader(subFilterStr);

        // A malformed header already throws inside parseSubscriptionHeader. A well-formed id
        // naming no known subscription throws here with the same InvalidHeader code.
        if (!await ValidateSubscriptionHeaderAsync(subscriptionHeader))
        {
            throw new ApiException<TErrorCodes>(
                Api.EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.InvalidHeader),
                "Invalid subscription ID: " + subFilterStr);
        }

        // The agent may be null, for example for a first-time OIDC user. The request then
        // continues with no agent, and only the header can set a subscription.
        TAgent? agent = await resolveAgentAsync(context, appIdStr, agentIdStr, oidcSubject, grantIdAppId);

        IEnumerable<TSubscriptionAccessModel>? agentSubs = null;

        if (agent != null)
        {
            agentSubs = await initializeAgentContextAsync(context, agent, agentIdStr);
        }

        // Must run after initializeAgentContextAsync, because the default choice reads the
        // root-role claims that SetClaimsAsync has just added.
        SubscriptionSpecifier? subscriptionSpecifier = await GetSubscriptionSpecifierAsync(context, subscriptionHeader, agent, agentSubs);
        if (subscriptionSpecifier != null)
        {
            context.SetRequestSubscription(subscriptionSpecifier.Value);
        }

        await next.Invoke(context);
    }

    private static Guid? parseSubscriptionHeader(string? subFilterStr)
    {
        // A missing or empty header returns null, meaning no subscription was requested.
        if (string.IsNullOrEmpty(subFilterStr))
        {
            return null;
        }

        if (!Guid.TryParse(subFilterStr, out var subscriptionHeader))
        {
            throw new ApiException<TErrorCodes>(
                Api.EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.InvalidHeader),
                "Invalid subscription ID: " + subFilterStr);
        }

        return subscriptionHeader;
    }

    private async Task<TAgent?> resolveAgentAsync(
        HttpContext context,
        string? appIdStr,
        string? agentIdStr,
        string? oidcSubject,
        string? grantIdAppId)
    {
        // An AppId claim wins over an AgentId claim when both exist. The chosen text goes to
        // Guid.Parse, which throws FormatException if it is not a GUID, and getRequiredAgentAsync
        // throws if no such agent exists.
        var authenticatedAgentIdStr = !string.IsNullOrEmpty(appIdStr) ? appIdStr : agentIdStr;

        if (!string.IsNullOrEmpty(authenticatedAgentIdStr))
        {
            return await getRequiredAgentAsync(Guid.Parse(authenticatedAgentIdStr));
        }
        else if (!string.IsNullOrEmpty(oidcSubject))
        {
            // Once a subject claim is present, the application_id claim is never consulted, even
            // when no user matches the subject.
            return await resolveUserBySubjectAsync(oidcSubject);
        }

        if (!string.IsNullOrEmpty(grantIdAppId))
        {
            return await resolveApplicationByGrantAppIdAsync(context, grantIdAppId);
        }

        return null;
    }

    private async Task<TAgent?> resolveUserBySubjectAsync(string oidcSubject)
    {
        TUser? user = await getUserBySubjectAsync(oidcSubject);
        // A missing user is treated as a new user: it is only logged and the request goes on
        // without an agent.
        if (user == null && Logger.IsEnabled(LogLevel.Debug))
        {
            Logger.LogDebug("New user detected, subject: {Subject}", oidcSubject);
        }

        return user;
    }

    private async Task<TAgent?> resolveApplicationByGrantAppIdAsync(HttpContext context, string grantIdAppId)
    {
        TApplication? application = await getApplicationByGrantAppIdAsync(grantIdAppId);

        if (application == null)
        {
            // An unregistered application is logged but not rejected, so the request continues
            // with no agent.
            Logger.LogError("Application with GrantId appication id {GrantIdAppId} not registered", grantIdAppId);
        }

        // The parent flag is written only when a parent grant application id is configured. With
        // configured id X, a claim of X adds IsParent "True" and any other value adds "False";
        // otherwise no flag is written and IsParent reads false.
        if (ParentIntegrationHelper.ParentGrantIdAppId != null)
        {
            context.User.SetIsParent(grantIdAppId == ParentIntegrationHelper.ParentGrantIdAppId);
        }

        return application;
    }

    private async Task<IEnumerable<TSubscriptionAccessModel>?> initializeAgentContextAsync(
        HttpContext context,
        TAgent agent,
        string? agentIdStr)
    {
        // When an AgentId claim already exists, no second one is added, so GetAgentId keeps
        // returning the original. Otherwise the resolved agent's id is recorded.
        if (string.IsNullOrEmpty(agentIdStr))
        {
            context.User.SetAgentId(agent.Id);
        }

        context.SetAgent(agent);

        if (ParentIntegrationHelper.IsIntegrationEnabled() && agent.Type == AgentTypes.User)
        {
            // Try to get parent information
            await ParentIntegrationHelper.AddParentInfoAsync(agent as TUser);
        }

        // The same subscription list becomes claims and is also returned for the subscription
        // choice, so it is loaded once per request.
        var agentSubs = await BusinessService.GetAgentSubscriptionsAsync(agent);
        await SetClaimsAsync(context.User, agent, agentSubs);

        return agentSubs;
    }

    private async Task<TAgent> getRequiredAgentAsync(Guid agentId)
    {
        // Keys embed the id, giving each agent its own entry such as
        // PostAuthenticationMiddleware:Agent:{agentId}.
        TAgent? agent = await getOrFetchAsync(
            $"{CacheKeyPrefix}:Agent:{agentId}",
            detached => EntitiesRepository.GetAgentAsync(agentId, detached));

        if (agent == null)
        {
            throw new InvalidOperationException($"No agent was found with id {agentId}");
        }

        return agent;
    }

    private Task<TUser?> getUserBySubjectAsync(string subject)
    {
        return getOrFetchAsync(
            $"{CacheKeyPrefix}:UserBySubject:{subject}",
            detached => EntitiesRepository.GetUserBySubjectAsync(subject, detached));
    }

    private Task<TApplication?> getApplicationByGrantAppIdAsync(string grantIdApplicationId)
    {
        return getOrFetchAsync(
            $"{CacheKeyPrefix}:ApplicationByGrantAppId:{grantIdApplicationId}",
            detached => EntitiesRepository.GetApplicationByGrantAppIdAsync(grantIdApplicationId, detached));
    }

    private async Task<T?> getOrFetchAsync<T>(
        string cacheKey,
        Func<bool, Task<T?>> getEntityAsync)
        where T : class
    {
        // Caching needs both the CacheRequestAgent option and a positive
        // RequestAgentCacheDuration. A zero or negative duration turns it off.
        var cacheDuration = GeneralConfig.Value.RequestAgentCacheDuration;

        // Cache disabled, perform the query directly
        if (!SpaOptions.Value.CacheRequestAgent || cacheDuration <= TimeSpan.Zero)
        {
            // The fetch callback gets false here and true on the cached path, where the entity
            // outlives this request.
            return await getEntityAsync(false);
        }

        // Check cache first
        if (MemoryCache.TryGetValue(cacheKey, out T? cached))
        {
            return cached;
        }

        // Fetch from database - don't track entities since this is a read-only operation
        var entity = await getEntityAsync(true);

        // Null results are never stored, so a lookup that finds nothing queries again on every
        // request.
        if (entity != null)
        {
            MemoryCache.Set(cacheKey, entity, cacheDuration);
        }

        return entity;
    }

    protected virtual async Task<bool> ValidateSubscriptionHeaderAsync(Guid? subscriptionHeader)
    {
        // No header, Guid.Empty and the root specifier id pass without a lookup. Any other id must
        // be found by the subscription cache. Derived classes may override this to change which
        // ids pass.
        bool subscriptionValid = subscriptionHeader == null ||
                                 subscriptionHeader == Guid.Empty ||
                                 subscriptionHeader == EngineConstants.SubscriptionSpecifierRoot;

        if (!subscriptionValid)
        {
            subscriptionValid = await subscriptionCache.GetAsync(subscriptionHeader!.Value) != null;
        }

        return subscriptionValid;
    }

    // Precedence runs as follows: a header always wins; otherwise any root-role claim leaves the
    // request without a subscription; otherwise the agent's first subscription with at least one
    // role is used.
    protected virtual Task<SubscriptionSpecifier?> GetSubscriptionSpecifierAsync(HttpContext context, Guid? subscriptionHeader, TAgent? agent, IEnumerable<TSubscriptionAccessModel>? agentSubs)
    {
        SubscriptionSpecifier? subscription = null;
        if (subscriptionHeader != null)
        {
            // Guid.Empty in the header asks explicitly for no subscription. Any other id,
            // including the root id, becomes a specifier for that id.
            subscription = subscriptionHeader == Guid.Empty ? null : new SubscriptionSpecifier(subscriptionHeader.Value);
        }
        else if (context.User.GetRootRoles<TRootRoles>().Count != 0)
        {
            subscription = null;
        }
        else if (agentSubs != null)
        {
            // if no subscription given in the request header or specified in some root role, pick the first subscription the agent has access
            var subAccess = agentSubs.FirstOrDefault(s => s.Roles.Any());

            // The choice follows the order returned by GetAgentSubscriptionsAsync. If no entry has
            // a role, no subscription is set.
            subscription = subAccess != null ? new SubscriptionSpecifier(subAccess.SubscriptionId) : null;
        }

        return Task.FromResult(subscription);
    }

    protected virtual Task SetClaimsAsync(ClaimsPrincipal user, TAgent agent, IEnumerable<TSubscriptionAccessModel> agentSubs)
    {
        // Root roles become claims under the root specifier and subscription roles under each
        // subscription id, in the format that GetRootRoles and GetRoles read back.
        foreach (var rootRole in agent.AllRootRoles)
        {
            user.SetRootRole(rootRole);
        }

        foreach (var x in agentSubs)
        {
            foreach (var role in x.Roles)
            {
                user.SetRole(x.SubscriptionId, role);
            }
        }

        // Only locked agents get the claim. An unlocked agent has none, which IsLocked reads as
        // false.
        if (agent.IsLocked)
        {
            user.SetIsLocked();
        }

        return Task.CompletedTask;
    }
}
