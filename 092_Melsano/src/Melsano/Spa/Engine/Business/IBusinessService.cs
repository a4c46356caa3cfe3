/*
 * Declares the engine's business-layer contract, generic over every entity, data, model and enum
 * type an application plugs in. Its members cover applications and their keys, agent subscription
 * and root access, events, invites, subscriptions, users, profiles, uploads, and calls for child
 * namespaces and parent updates. Only signatures appear here, so behaviour belongs to
 * implementations.
 */
using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Api.Profile;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.ParentIntegration;

namespace Melsano.Spa.Engine.Business;

/// <summary>
/// TUser and TApplication must both derive from TAgent and have parameterless constructors. Keys
/// and access records are bound to the same subscription and role types.
/// TSubscriptionAccessDetailedModel must derive from TSubscriptionAccessModel.
/// </summary>
public interface IBusinessService<
    TSubscription,
    TAgent,
    TUser,
    TApplication,
    TSubscriptionAccess,
    TApplicationKey,
    TSubscriptionData,
    TSubscriptionModel,
    TUserData,
    TUserModel,
    TAuthorizationData,
    TRootAuthorizationData,
    TSubscriptionAccessModel,
    TSubscriptionAccessDetailedModel,
    TEventTypes,
    TEntityTypes,
    TRoles,
    TRootRoles,
    TPermissions
>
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
    // Takes paging parameters plus a name argument and returns one page of application models,
    // typed by the access model and both role enums.
    Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> GetApplicationsAsync(
        PaginatedSearchParams searchParams,
        string name);

    Task<TApplication> GetApplicationAsync(Guid id);

    // The input type carries both TAuthorizationData and TRootAuthorizationData, so creation data
    // can hold subscription-level and root-level authorization.
    Task<TApplication> CreateApplicationAsync(ApplicationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data);

    Task DeleteApplicationAsync(TApplication app);

    Task<List<TApplicationKey>> GetApplicationKeysAsync(TApplication application);

    Task<TApplicationKey> GetApplicationKeyAsync(Guid id);

    // Returns a tuple pairing the key entity with a separate apiKey string, which callers read
    // from the second element; expiresOn may be null.
    Task<(TApplicationKey appKey, string apiKey)> CreateApplicationKeyAsync(TApplication application, string description, DateTimeOffset? expiresOn);

    // Takes raw certificate bytes and returns only the key entity, with no string beside it.
    Task<TApplicationKey> CreateApplicationPublicKeyAsync(TApplication application, byte[] certificateContent, string description, DateTimeOffset? expiresOn);

    Task DeleteApplicationKeyAsync(TApplicationKey appKey);

    Task<bool> IsApplicationNameAvailableAsync(string name);

    // Subscription-level and root-level access are updated through separate methods, each taking
    // its matching authorization data type.
    Task UpdateSubscriptionAccessAsync(TAgent agent, TAuthorizationData data);

    Task UpdateRootAccessAsync(TAgent agent, TRootAuthorizationData data);

    // The child-facing members use non-generic models with string roles, so callers need none of
    // this application's role enums; each takes the child's namespace string.
    Task<PaginatedSearchResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUsersForChildAsync(PaginatedSearchParams parameters, string childNamespace);

    // Unlike GetUserAccessDetailedForChildAsync, this result is wrapped in
    // ParentIntegrationResponse.
    Task<ParentIntegrationResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUserAccessForChildAsync(string subject, string childNamespace);

    Task<EngineUserModel<EngineSubscriptionAccessModel<string>, string>> GetUserAccessDetailedForChildAsync(string subject, string childNamespace);

    Task<IEnumerable<EngineSubscriptionModel>> GetSubscriptionsForChildAsync(string childNamespace);

    Task<ParentIntegrationResponse<EngineSubscriptionModel>> GetSubscriptionForChildAsync(Guid id, string childNamespace);

    // One overload takes the agent's id and the other an agent already loaded; both accept a null
    // subscription specifier.
    Task InitializeAsync(Guid agentId, SubscriptionSpecifier? requestSubscription);

    Task InitializeAsync(TAgent agent, SubscriptionSpecifier? requestSubscription);

    Task<TAgent> GetAgentAsync(Guid id);

    // The result is a dictionary keyed by agent id, built from any enumerable of ids.
    Task<Dictionary<Guid, AgentModel>> BulkGetAgentsAsync(IEnumerable<Guid> ids);

    // Uploads are read by id either as a stream or as a whole byte array.
    Task<Stream> OpenUploadAsync(Guid id);

    Task<byte[]> GetUploadAsync(Guid id);

    Task NormalizeDataProtectionKeysAsync(bool saveChanges = true);

    Task UpdateAgentLockStatusAsync(TAgent agent, UpdateAgentLockStatusRequest request);

    // It is synchronous and returns nothing, so it can only signal a missing subscription by
    // throwing.
    void EnsureSubscriptionSpecified();

    // Returns an untyped object; GetName takes the same entity-type tag to read a name from such
    // an object.
    Task<object> GetEntityAsync(TEntityTypes type, Guid id);

    string GetName(TEntityTypes type, object entity);
    
    Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetEventsAsync(PaginatedSearchParams searchParams);

    Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetAgentActionsAsync(TAgent agent, PaginatedSearchParams searchParams);

    // Application and user events come back as full lists, not paginated like GetEventsAsync and
    // GetAgentActionsAsync.
    Task<List<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>> GetApplicationEventsAsync(TApplication app);

    Task<List<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>>> GetUserEventsAsync(TUser user);

    Task<List<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>>> GetInvitesAsync();

    Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> GetInviteAsync(Guid id);

    // Creation takes a CreateInviteRequest while UpdateInviteAsync takes InviteData; both carry
    // the two authorization data types.
    Task<Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>> CreateInviteAsync(
        CreateInviteRequest<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> request);

    Task SendInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite);

    Task UpdateInviteAsync(
        Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite,
        InviteData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> data);

    Task DeleteInviteAsync(Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite);

    Task FulfillInviteAsync(
        Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData,
        TEntityTypes, TRoles, TRootRoles> invite,
        TAgent agent,
        bool deleteInvite);

    // The invite is identified by a claim code string rather than by its id.
    Task ClaimInviteAsync(string claimCode);

    Task<List<TSubscription>> GetSubscriptionsAsync();

    Task<TSubscription> GetSubscriptionAsync(Guid id);

    Task<TSubscription> CreateSubscriptionAsync(TSubscriptionData data);

    Task<TSubscription> UpdateSubscriptionAsync(TSubscription sub, TSubscriptionData data);

    // The id is nullable, so the check can be made with or without a subscription id.
    Task<bool> IsSubscriptionNameAvailableAsync(string name, Guid? id);

    // Registration and UpdateUserInfoAsync both take a ClaimsPrincipal, so their user details
    // arrive as claims of an identity.
    Task RegisterUserAsync(ClaimsPrincipal userIdentity);

    Task UpdateUserInfoAsync(TUser user, ClaimsPrincipal userIdentity);

    // globalSearch is a flag separate from the paging parameters.
    Task<PaginatedSearchResponse<TUserModel>> GetUsersAsync(PaginatedSearchParams parameters, bool globalSearch);

    Task<TUser> GetUserAsync(Guid id);
    // Returns a TUserModel rather than a TUser entity, unlike the neighbouring lookups.
    Task<TUserModel> GetUserFromParentAsync(string subject);

    Task<TUser> GetUserBySubjectAsync(string subject);

    // This is the only member that uses TPermissions, which appears solely in the profile model
    // type.
    Task<ProfileModel<TSubscriptionModel, TSubscriptionAccessDetailedModel, TRoles, TRootRoles, TPermissions>> GetProfileBySubjectAsync(string subject);

    /// <summary>
    /// Only considers users with a SubjectIdentifierType.GrantId.
    /// </summary>
    Task<PaginatedSearchResponse<TUserModel>> GetGrantIdUsersAsync(PaginatedSearchParams q);

    /// <summary>
    /// Only considers users with a SubjectIdentifierType.GrantId.
    /// </summary>
    Task<List<TUserModel>> ListTopGrantIdUsersAsync(string query, int limit);

    Task<TUser> CreateUserAsync(TUserData data);

    Task<IEnumerable<TSubscriptionAccessModel>> GetAgentSubscriptionsAsync(TAgent agent);

    // Synchronous: it works from a principal and subscription already in hand and returns no Task.
    TSubscriptionAccessDetailedModel GetSubscriptionAccessDetailedFromPrincipal(ClaimsPrincipal user, TSubscription sub);

    Task<List<TSubscriptionAccessDetailedModel>> GetProfileSubscriptionsAsync(ClaimsPrincipal user);

    Task<TUser> GetOrCreateRootUserAsync();

    // Users are updated by subject string rather than by entity.
    Task<TUser> UpdateUserAsync(string subject, TUserData data);

    /// <summary>
    /// Returns the permissions of the parent request user on a the SubscriptionId request context subscription.
    /// </summary>
    /// <exception cref="InvalidStateException">If the request context does not have a specified subscription.</exception>
    Task<UserPermissionsResponse<TRoles, TRootRoles>> GetUserPermissionsOnRequestSubscriptionAsync(TUser user);

    // The two On… members take a parent subscription id, and the user-access one also takes a
    // subject.
    Task OnParentSubscriptionUpdated(Guid parentSubscriptionId);

    Task OnUserAccessUpdated(string subject, Guid parentSubscriptionId);
}
