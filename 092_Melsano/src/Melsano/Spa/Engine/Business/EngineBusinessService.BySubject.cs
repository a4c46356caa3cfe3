/*
 * Holds subject-keyed operations of the business service: listing the applications of a subject,
 * building a child-system view of a user, and merging identity-provider users with stored user
 * records. Each method reads through EntitiesRepository and turns entities into models with
 * ModelConverter. GetUsersBySubjectsAsync loads all matching stored users in one query and then
 * pairs them with the incoming users in memory. The private invalidation helper reduces an agent
 * and its root data to the subject-and-sequence form of another overload.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Profile;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using System.Linq.Expressions;
using Grant.Id.Api.Models;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Spa.Engine.Business;

public abstract partial class EngineBusinessService<
    TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
    TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication,
    TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes,
    TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders> : IBusinessService<
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData,
    TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
    TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes,
        TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent,
        TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess,
        TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent,
        TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TMailFormatter : EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
        TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext,
        TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
        TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles,
        TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent,
    IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes,
        TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<
        TSubscriptionModel>, new()
{
    // Returns one page of the applications tied to the subject; start, count, search, orderBy and
    // ascending go to the repository unchanged.
    public async Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> GetApplicationsAsync(
        string subject, int? start, int? count, string? search, string orderBy, bool ascending)
    {
        // The lambda makes the repository return models, so entities never leave this call.
        return await EntitiesRepository.GetApplicationsAsync(subject, e => ModelConverter.ToModel(e), start, count, search, orderBy, ascending);
    }

    // The mapper is chosen by childNamespace, and the result uses string roles, so one return type
    // serves every child namespace.
    public async Task<EngineUserModel<EngineSubscriptionAccessModel<string>, string>> GetChildUserAsync(string subject, string childNamespace)
    {
        (TUserModel user, ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions> profile) = await GetUserAndProfileAsync(subject);
        // GetRequiredMapper receives childNamespace as given, and the user and its profile
        // subscriptions go to the mapper together so it sees all of the user's accesses.
        return ChildRoleMapperProvider.GetRequiredMapper(childNamespace).GetChildUserModel(user, profile.Subscriptions);
    }

    // Returns one model per entry of grantUsers, in the same order, duplicates included; an empty
    // input gives an empty list.
    public async Task<List<TUserModel>> GetUsersBySubjectsAsync(IEnumerable<UserModel> grantUsers)
    {
        // Each identity-provider user becomes a model through CreateModel; this model is the
        // result whenever no stored user has the same subject.
        IEnumerable<TUserModel> users = grantUsers.Select(x => CreateModel(x));
        IEnumerable<string> subjects = users.Select(u => u.Subject);
        // A single query fetches every stored user whose subject is in the list; EF Core turns
        // Contains into an IN filter, and Include loads AppSubscriptions with the users.
        List<TUser> aspNetUsers = await EntitiesRepository.Users.Where(u => subjects.Contains(u.Subject)).Include(x => x.AppSubscriptions).ToListAsync();
        List<TUserModel> userModels = new List<TUserModel>();
        // Matching runs in memory against the list already loaded, so the loop sends no per-user
        // lookup query.
        foreach (TUserModel grantUser in users)
        {
            // If more than one stored user has the same subject, only the first one found is used.
            TUser? aspNetUser = aspNetUsers.FirstOrDefault(u => u.Subject == grantUser.Subject);
            // A stored user takes precedence and is converted with the request's subscription and
            // its own agent subscriptions; those subscriptions are awaited one user at a time
            // inside the loop.
            userModels.Add(aspNetUser == null ? grantUser : ModelConverter.ToModel(aspNetUser, RequestSubscription, await GetAgentSubscriptionsAsync(aspNetUser)));
        }
        return userModels;
    }

    // Calls the overload that takes a subject and a sequence of strings, using the agent's Subject
    // and the data passed through ToEnumerable<string>().
    private async Task InvalidateRootAuthorizationDataAsync(TAgent agent, TRootAuthorizationData data)
    {
        await InvalidateRootAuthorizationDataAsync(agent.Subject, data.ToEnumerable<string>());
    }
}
