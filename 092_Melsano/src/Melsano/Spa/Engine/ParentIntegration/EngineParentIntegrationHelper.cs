/*
 * Provides virtual members that a site can override. Every read goes through GetAsync, which
 * builds the URL from the ParentIntegration settings, adds a namespace parameter when
 * ChildNamespace is set, and attaches a client-credentials bearer token when one is available. A
 * 404 becomes null and any other failure becomes a ParentApiException. The public getters turn
 * null into null models or empty results. The fill and create methods copy parent data onto local
 * entities without saving them, so saving is left to callers such as the subscription sync job.
 */
using System.Net.Http.Headers;
using Grant.Id.Client;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.ParentIntegration;

/// <summary>
/// Integration with a parent site: this site (the child) reads users, their accesses and subscriptions from the
/// parent's child-integration API ("api/child-integration"), calling it with this site's GrantId client token.
/// </summary>
public class EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData,
    TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    // All dependencies are protected so that overriding members in a site can use them, and none
    // is reassigned after construction.
    protected readonly IOptions<ParentConfig> Configuration;
    protected readonly IOptions<GeneralConfig> GeneralConfig;
    protected readonly IGrantIdSubscription GrantIdSubscription;
    protected readonly TSubscriptionCache SubscriptionCache;
    protected readonly IServiceProvider ServiceProvider;
    protected readonly TRoleAuthorizationService RoleAuthorizationService;

    public EngineParentIntegrationHelper(IOptions<ParentConfig> configuration, IOptions<GeneralConfig> generalConfig, IGrantIdSubscription grantIdSubscription,
        TSubscriptionCache subscriptionCache, IServiceProvider serviceProvider, TRoleAuthorizationService roleAuthorizationService)
    {
        Configuration = configuration;
        GeneralConfig = generalConfig;
        GrantIdSubscription = grantIdSubscription;
        SubscriptionCache = subscriptionCache;
        ServiceProvider = serviceProvider;
        RoleAuthorizationService = roleAuthorizationService;
    }

    // The fetch methods do not check this themselves; SyncSubscriptionsJob calls it before
    // fetching anything.
    public virtual bool IsIntegrationEnabled() => Configuration.Value.Enabled;

    /// <summary>
    /// The GrantId application id of the parent site (its "Parent" application here).
    /// </summary>
    public virtual string? ParentGrantIdAppId => Configuration.Value.GrantIdAppId;

    /// <summary>
    /// The namespace this site is known by at the parent (its child mapper's namespace there).
    /// </summary>
    protected virtual string? ChildNamespace => null;

    public virtual async Task<TUserModel?> GetUserAsync(string subject, SubscriptionSpecifier? subscription = null)
    {
        // Uses the v2 endpoint with the subject as a query parameter. A 404, or a response without
        // a model, gives null.
        var response = await GetAsync<ParentIntegrationResponse<TUserModel>>("api/v2/child-integration", new() { ["subject"] = subject });
        return response?.Model;
    }

    public virtual async Task<PaginatedSearchResponse<TUserModel>> GetUsersAsync(SubscriptionSpecifier? subscription, PaginatedSearchParams parameters)
    {
        // A null Q is left out of the URL, because GetAsync drops null values, while offset and
        // limit are always sent. For example, a null Q with offset 20 and limit 10 gives
        // ?offset=20&limit=10.
        var query = new Dictionary<string, string?>
        {
            ["q"] = parameters.Q,
            ["offset"] = parameters.Offset.ToString(),
            ["limit"] = parameters.Limit.ToString(),
        };
        // A 404 gives an empty response object rather than null.
        return await GetAsync<PaginatedSearchResponse<TUserModel>>("api/child-integration/users", query)
            ?? new PaginatedSearchResponse<TUserModel>();
    }

    public virtual async Task<TSubscriptionModel?> GetSubscriptionAsync(Guid parentSubscriptionId)
    {
        // The parent id goes into the path. A new empty dictionary is passed because GetAsync may
        // write the namespace into it.
        var response = await GetAsync<ParentIntegrationResponse<TSubscriptionModel>>($"api/v2/child-integration/subscriptions/{parentSubscriptionId}", new());
        return response?.Model;
    }

    public virtual async Task<IEnumerable<TSubscriptionModel>> GetSubscriptionsAsync()
    {
        // A 404 becomes an empty list, which the sync job then treats as every linked local
        // subscription being gone.
        return await GetAsync<List<TSubscriptionModel>>("api/child-integration/subscriptions", new()) ?? new List<TSubscriptionModel>();
    }

    /// <summary>
    /// Copies the parent's view of a user (its accesses) onto the local user entity.
    /// </summary>
    public virtual Task AddParentInfoAsync(TUser user, TUserModel? userModel)
    {
        // A null model leaves the user unchanged.
        if (userModel == null)
        {
            return Task.CompletedTask;
        }
        // The parent's data replaces the local data rather than being merged into it: the root
        // roles and the access list are overwritten, and a null list in the model clears them.
        user.RootRoles = userModel.RootRoles ?? Enumerable.Empty<TRootRoles>();
        // Each access is rebuilt with AgentId set to user.Id, so the user's Id must be set before
        // this call. The access's other fields get their default values.
        user.AppSubscriptions = (userModel.Subscriptions ?? Enumerable.Empty<TSubscriptionAccessModel>())
            .Select(s => new TSubscriptionAccess
            {
                SubscriptionId = s.SubscriptionId,
                AgentId = user.Id,
                Roles = s.Roles,
                ParentRoles = s.ParentRoles,
            }).ToList();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Fills the local fields of a user model obtained from the parent.
    /// </summary>
    public virtual void FillChildModel(TUserModel? userModel, TUser existingUser)
    {
        // Only the Id is overwritten, with the local user's Id, so the model points at the local
        // row. A null model is ignored.
        if (userModel != null)
        {
            userModel.Id = existingUser.Id;
        }
    }

    public virtual Task FillSubscriptionFromParentAsync(TSubscription sub, TSubscriptionModel data)
    {
        // The base version only links the row to its parent by id. It is used both for new rows
        // and when refreshing existing ones.
        sub.ParentSubscriptionId = data.Id;
        return Task.CompletedTask;
    }

    public virtual async Task<TSubscription> CreateInstanceFromParentSubscriptionAsync(TSubscriptionModel data)
    {
        // The instance is created by reflection, so TSubscription needs a public parameterless
        // constructor or this throws.
        var sub = (TSubscription)Activator.CreateInstance(typeof(TSubscription))!;
        // The local Id is newly generated and differs from the parent's id, which is kept in
        // ParentSubscriptionId.
        sub.Id = Guid.NewGuid();
        await FillSubscriptionFromParentAsync(sub, data);
        return sub;
    }

    protected virtual async Task<T?> GetAsync<T>(string path, Dictionary<string, string?> query) where T : class
    {
        // ApiUrl is used first and PublicUrl is the fallback. With neither set, every call throws
        // before any request is sent.
        var apiUrl = Configuration.Value.ApiUrl ?? Configuration.Value.PublicUrl
            ?? throw new InvalidOperationException("The parent integration URL is not set (ParentIntegration:ApiUrl)");
        if (ChildNamespace != null)
        {
            // This writes into the caller's dictionary, so a dictionary reused across calls keeps
            // the namespace entry.
            query["namespace"] = ChildNamespace;
        }
        // The path is resolved against apiUrl by Uri rules. A base ending in "/base/" keeps its
        // "base" segment, but without the trailing slash that segment is replaced by the path.
        // Pairs with null values are left out of the query string.
        var uri = QueryHelpers.AddQueryString(new Uri(new Uri(apiUrl), path).AbsoluteUri, query.Where(kv => kv.Value != null));
        using var client = new HttpClient();
        // Without client credentials, the request is sent with no Authorization header.
        if (GrantIdSubscription.HasClientCredentials)
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await GrantIdSubscription.GetClientAccessTokenAsync());
        }
        using var response = await client.GetAsync(uri);
        // 404 is the only status that maps to null; callers turn that null into null or empty
        // results.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
        {
            // The error body is read as an ErrorModel, and an empty body falls back to a blank
            // ErrorModel. A body that is not JSON makes JsonConvert throw before
            // ParentApiException can be thrown.
            var error = JsonConvert.DeserializeObject<ErrorModel<CommonErrorCodes>>(body) ?? new ErrorModel<CommonErrorCodes>();
            throw new ParentApiException(HttpMethod.Get, new Uri(uri), error);
        }
        // A successful response whose body is empty or "null" also gives null.
        return JsonConvert.DeserializeObject<T>(body);
    }
}
