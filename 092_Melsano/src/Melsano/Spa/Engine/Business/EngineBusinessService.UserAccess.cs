/*
 * Implements the user and application access part of the engine's business service, linking the
 * Grant.Id identity service, the local entity repository and parent-subscription integration.
 * Users listed by Grant.Id are enriched with locally stored access data, and profile updates go to
 * Grant.Id before the local copy is changed and saved. Subscription access comes from inherited
 * parent subscriptions when integration is on and the agent is a user, and from the agent's own
 * subscriptions otherwise. Several methods read the shared RequestSubscription to choose between
 * root roles and per-subscription roles. Virtual hooks let derived services adjust requests and
 * entities before they are saved.
 */
using System.Linq.Expressions;
using System.Security.Claims;
using Grant.Id.Api.Applications;
using Grant.Id.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Business;

public abstract partial class EngineBusinessService
    <
    TEntitiesRepository, TAppDbContext,
    TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TMailFormatter,
    TModelConverter, TParentIntegrationHelper,

    TSubscription, TAgent, TUser, TApplication,
    TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders
    > :
    IBusinessService
    <
    TSubscription, TAgent, TUser, TApplication,
    TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel,
    TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel,
    TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions
    >
    where TEntitiesRepository: Melsano.Spa.Engine.Entities.EngineEntitiesRepository<
    TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess,
    TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles,
    TRootRoles>
    where TAppDbContext : EngineDbContext<
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles,
    TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<
    TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess,
    TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles,
    TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<
    TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
    TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<
    TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication,
    TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes,
    TRoles, TRootRoles>
    where TMailFormatter : EngineMailFormatter<
    TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEventTypes,
    TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<
    TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
    TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext,
    TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication,
    TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
    TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles,
    TRootRoles, TPermissions>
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
    // Converts each Grant.Id user to a model, then looks up the local user with the same Subject,
    // one query per user, and copies its access data onto the model. Grant.Id users with no local
    // record keep only the converted fields and must pass the filter at the end on their email
    // alone.
    protected virtual async Task<List<TUserModel>> SelectGrantIdUsersAsync(IEnumerable<Grant.Id.Api.Models.UserModel> grantUsers)
    {
        var models = grantUsers.Select(gu => ModelConverter.ConvertModel(gu)).ToList();

        // Fill with user details (access)
        foreach (var gu in models)
        {
            var syncedUser = await EntitiesRepository.Users.FirstOrDefaultAsync(u => u.Subject == gu.Subject);
            if (syncedUser != null)
            {
                ModelConverter.FillUser(gu, syncedUser);
            }
        }

        return models.Where(u => u.Subscriptions.Any() || u.RootRoles.Any() || (!string.IsNullOrEmpty(u.EmailAddress) && !u.EmailAddress.EndsWith("@company.example"))).ToList();
    }

    // Completes synchronously. A null collection becomes empty, so callers get an empty sequence
    // rather than null. The Select is deferred, so ToModel runs only when the result is
    // enumerated.
    public virtual Task<IEnumerable<TSubscriptionAccessModel>> GetAgentSubscriptionsAsync(TAgent agent)
    {
        IEnumerable<TSubscriptionAccessModel> subs;
        // With parent integration on, a user's access is taken only from InheritedSubscriptions
        // and its AppSubscriptions are ignored. Applications, and every agent when integration is
        // off, use AppSubscriptions.
        if (ParentIntegrationHelper.IsIntegrationEnabled() && agent is TUser user)
        {
            subs = (user.InheritedSubscriptions ?? new List<TSubscriptionAccess>()).Select(s => ModelConverter.ToModel(s));
        }
        else
        {
            subs = (agent.AppSubscriptions ?? new List<TSubscriptionAccess>()).Select(s => ModelConverter.ToModel(s));
        }

        return Task.FromResult(subs);
    }

    // Takes the roles from the principal's claims for sub.Id, not from stored access entries, so
    // the result reflects what the caller's token carries for that subscription.
    public TSubscriptionAccessDetailedModel GetSubscriptionAccessDetailedFromPrincipal(ClaimsPrincipal user, TSubscription sub)
    {
        var detailed = new TSubscriptionAccessDetailedModel
        {
            Roles = user.GetRoles<TRoles>(sub.Id),
            Subscription = ModelConverter.ToModel(sub),
            SubscriptionId = sub.Id
        };

        return detailed;
    }

    // Extension point called by UpdateUserAsync after Name and EmailAddress are assigned and
    // before SaveChangesAsync. Changes made here are saved in the same call. The default does
    // nothing.
    protected virtual Task UpdateUserBeforeSaveChangesAsync(TUser user, TUserData data)
    {
        return Task.CompletedTask;
    }

    // Order matters: the Grant.Id update runs before any local field changes. If it throws, the
    // exception propagates before the assignments, so the cached user keeps its old values and
    // nothing is saved.
    public virtual async Task<TUser> UpdateUserAsync(string subject, TUserData data)
    {
        var cachedUser = await GetUserBySubjectAsync(subject);

        var grantIdUserInfo = await GrantIdUserService.GetUserAsync(cachedUser.Subject);

        var grantIdUpdateRequest = await GetGrantIdUpdateUserRequestAsync(cachedUser, data, grantIdUserInfo);

        try
        {
            await GrantIdUserService.UpdateUserAsync(subject, grantIdUpdateRequest);
        }
        catch (GrantIdApiException gex)
        {
            // Rewraps the Grant.Id failure as the engine's GrantIdApiError code, carrying the
            // Grant.Id description as the message.
            throw new ApiException<TErrorCodes>(CommonErrorCodes.GrantIdApiError.Cast<TErrorCodes>(), gex.Description);
        }
        cachedUser.Name = data.Name;
        cachedUser.EmailAddress = data.EmailAddress;

        await UpdateUserBeforeSaveChangesAsync(cachedUser, data);

        await EntitiesRepository.SaveChangesAsync();
        return cachedUser;
    }

    // Name and email come from the caller's data. Phone and Username are copied from the current
    // Grant.Id record so the update resends their existing values. An empty email string is sent
    // as null. Derived services can override this to build a different request.
    protected virtual Task<ApplicationCreateUserRequest> GetGrantIdUpdateUserRequestAsync(TUser user, TUserData data, Grant.Id.Api.Models.UserInfoModel grantIdUser)
    {
        var grantIdUpdateRequest = new ApplicationCreateUserRequest
        {
            Name = data.Name,
            Email = data.EmailAddress == string.Empty ? null : data.EmailAddress,
            Phone = grantIdUser.Phone,
            Username = grantIdUser.Username,
            Claims = null
        };

        return Task.FromResult(grantIdUpdateRequest);
    }

    public virtual async Task<UserPermissionsResponse<TRoles, TRootRoles>> GetUserPermissionsOnRequestSubscriptionAsync(TUser user)
    {
        var subscriptions = await GetAgentSubscriptionsAsync(user);
        var userModel = ModelConverter.ToModel(user, RequestSubscription, subscriptions);

        // For the root subscription only root roles are returned. Otherwise the roles come from
        // the first subscription entry in the model, or an empty list when there is none.
        if (RequestSubscription!.Value.IsRoot)
        {
            return new UserPermissionsResponse<TRoles, TRootRoles>
            {
                RootRoles = userModel.RootRoles
            };
        }

        return new UserPermissionsResponse<TRoles, TRootRoles>
        {
            Roles = userModel.Subscriptions.FirstOrDefault()?.Roles ?? new List<TRoles>()
        };
    }

    // Checks run before anything is built: a request subscription must be set, the authorization
    // data must be valid, and the name must be free. A taken name fails with AlreadyExists and a
    // message naming the subscription specifier.
    public virtual async Task<TApplication> CreateApplicationAsync(ApplicationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data)
    {
        EnsureSubscriptionSpecified();

        EnsureAuthorizationDataIsValid(data.AuthorizationData);

        if (!await IsApplicationNameAvailableAsync(data.Name))
        {
            throw new ApiException<TErrorCodes>(EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.AlreadyExists), $"An application already exists with name '{data.Name}' on subscription {RequestSubscription!.Value.Specifier}");
        }

        var app = new TApplication
        {
            Id = Guid.NewGuid(),
            Name = data.Name,
            SubscriptionSpecifier = RequestSubscription!.Value
            
        };
        
        // On the root subscription the app gets the requested root roles, or none, and no
        // subscription access entry. On any other subscription it gets no root roles and exactly
        // one access entry for the request subscription.
        app.RootRoles = RequestSubscription!.Value.IsRoot ? data.RootAuthorizationData?.Roles ?? [] : [];
        app.AppSubscriptions = [];
        // An empty or missing GrantAppId is stored as null.
        app.GrantAppId = !string.IsNullOrEmpty(data.RootAuthorizationData?.GrantAppId) ? data.RootAuthorizationData.GrantAppId : null;
        if (!RequestSubscription!.Value.IsRoot)
        {
            app.AppSubscriptions.Add(new TSubscriptionAccess
            {
                SubscriptionSpecifier = RequestSubscription!.Value,
                Roles = data.AuthorizationData?.Roles ?? []
            });
        }

        EntitiesRepository.AddEntity(app);

        // The event text lists the roles just assigned. First() cannot fail here, because on a
        // non-root subscription one access entry was added above.
        AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.CreateApplication), app, $"Roles: {(RequestSubscription!.Value.IsRoot
            ? app.RootRoles.JoinAsString()
            : app.AppSubscriptions.First().Roles.JoinAsString())}");

        await EntitiesRepository.SaveChangesAsync();
        return app;
    }

    // Brings the local copy of a parent subscription in line with the parent's current state.
    // IgnoreQueryFilters lets the lookup also match rows excluded by the context's global filters,
    // so a subscription marked deleted earlier can be revived.
    public virtual async Task OnParentSubscriptionUpdated(Guid parentSubscriptionId)
    {
        var parentSub = await ParentIntegrationHelper.GetSubscriptionAsync(parentSubscriptionId);
        var integratedSub = await EntitiesRepository.Subscriptions.IgnoreQueryFilters().FirstOrDefaultAsync(s => s.ParentSubscriptionId == parentSubscriptionId);
        // Four cases. If there is no local copy and the parent exists, one is created. If both
        // exist, the local copy is undeleted and refilled. If only the local copy exists, it is
        // marked deleted. If neither exists, only the save runs.
        if (integratedSub == null && parentSub != null)
        {
            var integratedSubInstance = await ParentIntegrationHelper.CreateInstanceFromParentSubscriptionAsync(parentSub);
            await EntitiesRepository.AddEntityAsync(integratedSubInstance);
        }
        else if (parentSub != null)
        {
            integratedSub!.IsDeleted = false;
            await ParentIntegrationHelper.FillSubscriptionFromParentAsync(integratedSub, parentSub);
        }
        else if (integratedSub != null)
        {
            integratedSub.IsDeleted = true;
        }

        await EntitiesRepository.SaveChangesAsync();
    }

    // Extension point for reacting to a user's access change on a parent subscription. The default
    // does nothing.
    public virtual Task OnUserAccessUpdated(string subject, Guid parentSubscriptionId)
    {
        return Task.CompletedTask;
    }
}
