/*
 * Handles the subscription and user operations of the business service: creating and updating
 * subscriptions, registering users from OIDC claims, creating users inside the request
 * subscription, searching users and building profiles. Writes add or change entities through
 * EntitiesRepository, record an event with AddEvent, run an overridable before-save hook and then
 * save once, so whatever the hook changes is stored in the same save. Many reads and writes depend
 * on RequestSubscription, where the root subscription works with root roles and any other
 * subscription works with subscription access rows. With parent integration enabled, user listing
 * goes to ParentIntegrationHelper and single-user lookups get parent info added. Grant.Id user
 * queries go through GrantIdUserService and SelectGrantIdUsersAsync.
 */
using System.Data;
using System.Security.Claims;
using Grant.Id.Api.Users;
using Grant.Id.Client;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Entities;
using Melsano.Spa.Api.Profile;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Business;

/// <summary>
///     Application business logic service base.
/// </summary>
/// <typeparam name="TEntitiesRepository">Application entities repository implementation type.</typeparam>
/// <typeparam name="TAppDbContext">Application database context implementation type.</typeparam>
/// <typeparam name="TRoleAuthorizationService">Application role authorization service implementation type.</typeparam>
/// <typeparam name="TSubscriptionMapper">Subscription mapper implementation type.</typeparam>
/// <typeparam name="TSubscriptionCache">Application subscriptions cache implementation type.</typeparam>
/// <typeparam name="TMailFormatter">E-mail content formatter implementation type.</typeparam>
/// <typeparam name="TModelConverter">Model converter implementation type.</typeparam>
/// <typeparam name="TParentIntegrationHelper">Parent integration helper implementation type.</typeparam>
/// <typeparam name="TSubscription">Subscription entity type.</typeparam>
/// <typeparam name="TAgent">Subscription agent entity type.</typeparam>
/// <typeparam name="TUser">Subscription user entity type.</typeparam>
/// <typeparam name="TApplication">Subscription application entity type.</typeparam>
/// <typeparam name="TSubscriptionAccess">Subscription access entity type.</typeparam>
/// <typeparam name="TApplicationKey">Subscription application key entity type.</typeparam>
/// <typeparam name="TSubscriptionData">Subscription creation/update data type.</typeparam>
/// <typeparam name="TSubscriptionModel">Subscription API model type.</typeparam>
/// <typeparam name="TUserData">User creation/update data type.</typeparam>
/// <typeparam name="TUserModel">User API model type.</typeparam>
/// <typeparam name="TAuthorizationData">User authorization data type.</typeparam>
/// <typeparam name="TRootAuthorizationData">Root authorization data type.</typeparam>
/// <typeparam name="TSubscriptionAccessModel">Subscription access model type.</typeparam>
/// <typeparam name="TSubscriptionAccessDetailedModel">Detailed subscription access model type, containing subscription model.</typeparam>
/// <typeparam name="TEventTypes">Application events enumeration type.</typeparam>
/// <typeparam name="TEntityTypes">Entity type enumeration type.</typeparam>
/// <typeparam name="TErrorCodes">Application API error codes enumeration type.</typeparam>
/// <typeparam name="TRoles">Application roles enumeration type.</typeparam>
/// <typeparam name="TRootRoles">Root roles enumeration type.</typeparam>
/// <typeparam name="TPermissions">Subscription permissions enumeration type.</typeparam>
/// <typeparam name="TBlobStorageFolders">Blob storage folders enumeration type.</typeparam>
public abstract partial class EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
    TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes,
        TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TMailFormatter : EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes,
        TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    public virtual async Task<TSubscription> CreateSubscriptionAsync(TSubscriptionData data)
    {
        // The entity is added and its event recorded before the hook runs, so
        // CreateSubscriptionBeforeSaveChangesAsync sees a tracked subscription and its changes are
        // saved with it by the single SaveChangesAsync.
        var sub = CreateInstanceFromSubscriptionData(data);
        EntitiesRepository.AddEntity(sub);
        AddEvent(CommonEventTypes.CreateSubscription.TransformEnum<CommonEventTypes, TEventTypes>(), sub);
        await CreateSubscriptionBeforeSaveChangesAsync(data, sub);
        await EntitiesRepository.SaveChangesAsync();

        return sub;
    }

    public virtual async Task<TSubscription> UpdateSubscriptionAsync(TSubscription sub, TSubscriptionData data)
    {
        // Same order as creation: fill, record the event, run the hook, then save once; the
        // subscription is expected to be tracked already, since it is not added to the repository
        // here.
        FillSubscriptionFromData(sub, data);
        AddEvent(CommonEventTypes.UpdateSubscription.TransformEnum<CommonEventTypes, TEventTypes>(), sub);
        await UpdateSubscriptionBeforeSaveChangesAsync(sub, data);
        await EntitiesRepository.SaveChangesAsync();

        return sub;
    }

    public virtual async Task<bool> IsSubscriptionNameAvailableAsync(string name, Guid? id = null)
    {
        // The name is compared in its DbNormalize form against NormalizedName, and deleted
        // subscriptions are ignored, so a deleted subscription's name counts as available again.
        IQueryable<TSubscription> q = EntitiesRepository.Subscriptions.Where(s => !s.IsDeleted && s.NormalizedName == name.DbNormalize());
        // Passing id excludes that subscription, so renaming subscription X to its current name
        // still returns true, while the same name on another live subscription returns false.
        if (id != null)
        {
            q = q.Where(s => s.Id != id.Value);
        }

        return !await q.AnyAsync();
    }

    // Default hook for RegisterUserAsync that does nothing; it runs after OIDC info is copied and
    // before the save, so an override can change the user and have it stored in the same save.
    public virtual Task RegisterUserBeforeSaveChangesAsync(ClaimsPrincipal userIdentity, TUser user)
    {
        return Task.CompletedTask;
    }

    public virtual async Task<TUser> GetOrCreateRootUserAsync()
    {
        // The root user has the fixed EngineConstants.RootAgentId, so the lookup by id decides
        // whether it exists; a second call returns the stored user without adding events.
        var rootUser = await EntitiesRepository.GetUserAsync(EngineConstants.RootAgentId);
        if (rootUser == null)
        {
            // The root user gets every value of TRootRoles found by Enum.GetValues, so root roles
            // added to the enum later are part of a newly created root user.
            rootUser = new TUser { Id = EngineConstants.RootAgentId, Subject = "ffffffff-ffff-ffff-ffff-ffffffffffff", Name = "Root", RootRoles = [..Enum.GetValues(typeof(TRootRoles)).OfType<TRootRoles>()] };
            EntitiesRepository.AddEntity(rootUser);
            AddEvent(CommonEventTypes.CreateUser.Cast<TEventTypes>(), CommonEntityTypes.User.Cast<TEntityTypes>(), EngineConstants.RootAgentId, SubscriptionSpecifier.Root, "Root user registered");
            await EntitiesRepository.SaveChangesAsync();
        }

        return rootUser;
    }

    public virtual async Task RegisterUserAsync(ClaimsPrincipal userIdentity)
    {
        // FindFirst("sub") is dereferenced directly, so a principal without a "sub" claim throws
        // NullReferenceException before any lookup.
        var subject = userIdentity.FindFirst("sub").Value;
        var user = await EntitiesRepository.GetUserBySubjectAsync(subject);
        if (user == null)
        {
            // A new user starts with no root roles and no name; the name and e-mail come from
            // UpdateOidcInfo below.
            user = new TUser { Id = Guid.NewGuid(), Subject = subject, RootRoles = [] };
            EntitiesRepository.AddEntity(user);
            AddEvent(CommonEventTypes.CreateUser.TransformEnum<CommonEventTypes, TEventTypes>(), CommonEntityTypes.User.TransformEnum<CommonEntityTypes, TEntityTypes>(), user.Id, SubscriptionSpecifier.Root);

            // AnyAsync queries the database, not the tracked but unsaved user added above, so it
            // is false only when no user row is stored yet, including the root user from
            // GetOrCreateRootUserAsync.
            var hasRootUser = await EntitiesRepository.Users.AnyAsync();
            // Only the first user registered without parent integration gets all root roles, and a
            // separate GrantRootAccess event records that.
            if (!hasRootUser && !ParentIntegrationHelper.IsIntegrationEnabled())
            {
                user.RootRoles = [..Enum.GetValues(typeof(TRootRoles)).OfType<TRootRoles>()];
                AddEvent(CommonEventTypes.GrantRootAccess.TransformEnum<CommonEventTypes, TEventTypes>(), CommonEntityTypes.User.TransformEnum<CommonEntityTypes, TEntityTypes>(), user.Id, SubscriptionSpecifier.Root,
                    "Full access granted to initial user");
            }
        }

        // Runs for new and existing users alike, so each registration refreshes name and e-mail
        // from the current claims before saving.
        UpdateOidcInfo(user, userIdentity);
        await RegisterUserBeforeSaveChangesAsync(userIdentity, user);

        try
        {
            // If two requests register the same subject at once, the second insert violates a
            // unique constraint and is dropped here; any other save error still propagates to the
            // caller.
            await EntitiesRepository.SaveChangesAsync();
        }
        catch (Exception ex) when (EngineUtil.IsUniqueViolationSqlException(ex))
        {
            // unique constraint violation: concurrent registration -- ignored
        }
    }

    public virtual async Task UpdateUserInfoAsync(TUser user, ClaimsPrincipal userIdentity)
    {
        // Saves only when UpdateOidcInfo reports a change, so a sign-in with unchanged claims does
        // not write to the database.
        if (UpdateOidcInfo(user, userIdentity))
        {
            await EntitiesRepository.SaveChangesAsync();
        }
    }

    // Returns true when the name or e-mail was changed. A missing or empty claim never overwrites
    // a stored value, and the e-mail claim is read only when config.EmailAddressClaim is set.
    protected virtual bool UpdateOidcInfo(TUser user, ClaimsPrincipal userIdentity)
    {
        var config = OidcConfig.Value;
        var updated = false;
        var name = userIdentity.FindFirst(config.NameClaim)?.Value;
        if (!string.IsNullOrEmpty(name) && name != user.Name)
        {
            user.Name = name;
            updated = true;
        }

        if (!string.IsNullOrEmpty(config.EmailAddressClaim))
        {
            var email = userIdentity.FindFirst(config.EmailAddressClaim)?.Value;
            if (!string.IsNullOrEmpty(email) && email != user.EmailAddress)
            {
                user.EmailAddress = email;
                updated = true;
            }
        }

        return updated;
    }

    // Builds the base user query with access rows loaded. With no request subscription, or when
    // globalSearch is true, every user is returned.
    protected virtual IQueryable<TUser> FilterSubscription(bool globalSearch)
    {
        IQueryable<TUser> q = EntitiesRepository.Users.Include(u => u.AppSubscriptions);

        if (RequestSubscription != null && !globalSearch)
        {
            if (RequestSubscription.Value.IsRoot)
            {
                // In the root subscription only users holding at least one root role, meaning
                // nonzero RootRoleFlags, are listed.
                q = q.Where(u => u.RootRoleFlags != 0);
            }
            else
            {
                // In a normal subscription a user is listed only with an access row for that
                // subscription whose RoleFlags are nonzero; a row with no roles does not count.
                q = q.Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == RequestSubscription.Value.DbSubscriptionId && sa.RoleFlags != 0));
            }
        }

        return q;
    }

    public virtual async Task<PaginatedSearchResponse<TUserModel>> GetUsersAsync(PaginatedSearchParams parameters, bool globalSearch)
    {
        // With parent integration on, the parent supplies the whole result and the local filters,
        // search and paging below are skipped.
        if (ParentIntegrationHelper.IsIntegrationEnabled())
        {
            return await ParentIntegrationHelper.GetUsersAsync(RequestSubscription, parameters);
        }

        var query = FilterSubscription(globalSearch);

        // The search term filter, then sorting by NormalizedName in the requested direction, are
        // applied before paging so Skip/Take cut a stable ordered list.
        query = query.UserWithSearchTerm<TSubscription, TAgent, TUser, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>(parameters.Q);
        query = query.OrderBy(u => u.NormalizedName, parameters.Order);

        // Offset and Limit are applied as Skip/Take; for example Offset 40 and Limit 20 return
        // users 41 to 60 of the sorted, filtered list.
        var list = await query.Skip(parameters.Offset).Take(parameters.Limit).ToListAsync();
        var models = new List<TUserModel>();
        foreach (var u in list)
        {
            // Subscriptions are fetched one user at a time with an awaited call, so a page of 20
            // users makes 20 extra lookups after the page query.
            models.Add(ModelConverter.ToModel(u, RequestSubscription, await GetAgentSubscriptionsAsync(u)));
        }

        // CountAsync runs on the query without Skip/Take, so TotalCount is the number of all
        // matching users, not the size of this page.
        return new PaginatedSearchResponse<TUserModel> { Items = models, TotalCount = await query.CountAsync() };
    }

    public virtual async Task<TUser> GetUserAsync(Guid id)
    {
        // A missing user becomes an ApiException with AgentNotFound rather than a null result;
        // parent info is added to the returned entity only when integration is enabled.
        var user = await EntitiesRepository.GetUserAsync(id) ?? throw new ApiException<TErrorCodes>(CommonErrorCodes.AgentNotFound.TransformEnum<CommonErrorCodes, TErrorCodes>(), $"User not found: {id}");
        if (ParentIntegrationHelper.IsIntegrationEnabled())
        {
            await ParentIntegrationHelper.AddParentInfoAsync(user, RequestSubscription);
        }

        return user;
    }

    // The parent system is the source of the returned model; when a local user with the same
    // subject exists, FillChildModel adds its local data to that model.
    public virtual async Task<TUserModel> GetUserFromParentAsync(string subject)
    {
        var user = await ParentIntegrationHelper.GetUserAsync(subject, RequestSubscription);
        var existingUser = await EntitiesRepository.GetUserBySubjectAsync(subject);
        if (existingUser != null)
        {
            ParentIntegrationHelper.FillChildModel(user, existingUser);
        }

        return user;
    }

    public virtual async Task<TUser> CreateUserAsync(TUserData data)
    {
        // EnsureSubscriptionSpecified must come first because the code below reads
        // RequestSubscription.Value, which requires a request subscription.
        EnsureSubscriptionSpecified();
        EnsureAuthorizationDataIsValid(data.AuthorizationData);

        var user = new TUser
        {
            Id = Guid.NewGuid(),
            EmailAddress = data.EmailAddress,
            Name = data.Name,
            Subject = data.Subject,
            RootRoles = RequestSubscription.Value.IsRoot ? (data.RootAuthorizationData as EngineRootAuthorizationData<TRootRoles>)?.Roles ?? [] : [],
            AppSubscriptions = []
        };

        // Outside the root subscription the user gets one access row for the request subscription;
        // a null AuthorizationData gives an empty role set, while a non-null object of another
        // type makes the direct cast throw.
        if (!RequestSubscription.Value.IsRoot)
        {
            user.AppSubscriptions.Add(new TSubscriptionAccess { SubscriptionId = RequestSubscription.Value.NormalSubscriptionId, Roles = ((EngineAuthorizationData<TRoles>)data.AuthorizationData)?.Roles ?? [] });
        }

        EntitiesRepository.AddEntity(user);
        // The event text lists the granted roles; First() is safe in the non-root branch because
        // exactly one access row was added above.
        AddEvent(CommonEventTypes.CreateUser.TransformEnum<CommonEventTypes, TEventTypes>(),
            CommonEntityTypes.User.TransformEnum<CommonEntityTypes, TEntityTypes>(),
            user.Id,
            RequestSubscription.Value,
            "Granted access to subscription with roles: " + (RequestSubscription.Value.IsRoot ? user.RootRoles.JoinAsString() : user.AppSubscriptions.First().Roles.JoinAsString()));
        await EntitiesRepository.SaveChangesAsync();

        return user;
    }

    // Works from the cached subscription list and the principal's claims only, so it makes no
    // database call and returns an already completed task.
    public virtual Task<List<TSubscriptionAccessDetailedModel>> GetProfileSubscriptionsAsync(ClaimsPrincipal user)
    {
        var subs = SubscriptionCache.List();
        var res = new List<TSubscriptionAccessDetailedModel>();
        foreach (var sub in subs)
        {
            // A subscription is included only when the principal has at least one permission in
            // it.
            if (RoleAuthorizationService.GetSubscriptionPermissions(user, new SubscriptionSpecifier(sub.Id)).Any())
            {
                res.Add(GetSubscriptionAccessDetailedFromPrincipal(user, sub));
            }
        }

        // Results are sorted by subscription name, so the order does not depend on the cache
        // order.
        return Task.FromResult(res.OrderBy(s => s.Subscription.Name).ToList());
    }

    public virtual async Task<TUser> GetUserBySubjectAsync(string subject)
    {
        // Same lookup as GetUserAsync but keyed by the external subject, with the same
        // AgentNotFound error and optional parent info.
        var user = await EntitiesRepository.GetUserBySubjectAsync(subject) ?? throw new ApiException<TErrorCodes>(CommonErrorCodes.AgentNotFound.Cast<TErrorCodes>(), "User not found with subject: " + subject);
        if (ParentIntegrationHelper.IsIntegrationEnabled())
        {
            await ParentIntegrationHelper.AddParentInfoAsync(user, RequestSubscription);
        }

        return user;
    }

    public virtual async Task<(TUserModel, ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>)> GetUserAndProfileAsync(string subject)
    {
        var user = await EntitiesRepository.GetUserBySubjectAsync(subject) ?? throw new ApiException<TErrorCodes>(CommonErrorCodes.AgentNotFound.Cast<TErrorCodes>(), "User with subject " + subject + " not found");
        ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions> profile = new()
        {
            AdminRoles = user.AllRootRoles.ToList(),
            Subscriptions = []
        };

        var subs = new List<TSubscriptionAccessDetailedModel>();
        var allSubs = SubscriptionCache.List();
        // The user's access rows are loaded once and reused for the permission checks, the
        // detailed models and the returned user model.
        var userSubs = await GetAgentSubscriptionsAsync(user);
        foreach (var sub in allSubs)
        {
            // access is null when the user has no access row for this subscription; it is still
            // passed to ToDetailedModel if the permission check from access rows and root roles
            // succeeds.
            var access = userSubs.FirstOrDefault(s => s.SubscriptionId == sub.Id);
            if (RoleAuthorizationService.GetSubscriptionPermissions(userSubs, user.AllRootRoles, new SubscriptionSpecifier(sub.Id)).Any())
            {
                subs.Add(ModelConverter.ToDetailedModel(access, sub));
            }
        }

        // Subscriptions are ordered by name, matching GetProfileSubscriptionsAsync.
        profile.Subscriptions = [..subs.OrderBy(s => s.Subscription.Name)];

        return (ModelConverter.ToModel(user, RequestSubscription, userSubs), profile);
    }

    public virtual async Task<ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>> GetProfileBySubjectAsync(string subject)
    {
        // Builds the user model as well and discards it; callers needing both should use
        // GetUserAndProfileAsync to avoid doing the same work twice.
        var (_, profile) = await GetUserAndProfileAsync(subject);

        return profile;
    }

    public virtual async Task<PaginatedSearchResponse<TUserModel>> GetGrantIdUsersAsync(PaginatedSearchParams parameters)
    {
        // Grant.Id pages by page index, derived by integer division: Offset 40 and Limit 20 give
        // page 2, Offset 30 and Limit 20 give page 1, so offsets that are not multiples of Limit
        // are rounded down; a Limit of 0 throws DivideByZeroException.
        var gid = await GrantIdUserService.QueryUsersPaginatedAsync(parameters.Q, parameters.Limit, parameters.Offset / parameters.Limit);

        // TotalCount is the count reported by Grant.Id for the query, not the number of items in
        // this page.
        return new PaginatedSearchResponse<TUserModel>
        {
            TotalCount = gid.Count,
            Items = await SelectGrantIdUsersAsync(gid.Users)
        };
    }

    public virtual async Task<List<TUserModel>> ListTopGrantIdUsersAsync(string query, int limit)
    {
        // Returns at most limit matches from Grant.Id with no offset, then converts them to user
        // models through the same SelectGrantIdUsersAsync step as the paginated search.
        var result = await GrantIdUserService.QueryUsersAsync(query, limit);

        return await SelectGrantIdUsersAsync(result);
    }
}
