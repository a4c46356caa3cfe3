/*
 * Holds the per-request state and shared operations of a generic business service: the acting
 * agent and the requested subscription, lookups of subscriptions, agents and uploads, event
 * recording, and model-error collection. One of the InitializeAsync overloads must run first,
 * because the subscription guards, GetUserAgent, AddEvent, MapApplicationModel and GetEventsAsync
 * all read Agent or RequestSubscription, which stay unset until then. AddEvent overloads all
 * funnel into one method that adds an event entity through the repository; saving is left to the
 * caller. Validation works in two steps: AddModelError and its indexed forms collect messages
 * under keys, and EnsureValidModel then throws them all at once.
 */
using System.Xml.Linq;
using Grant.Id.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataProtection;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Business;

public abstract partial class EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
    TMailFormatter, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
    TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel,
    TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles, TPermissions>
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
    where TMailFormatter : EngineMailFormatter<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEventTypes,
        TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel,
        TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData,
        TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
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
    // Non-injected things...
    /// <summary>
    /// The agent who is performing this action
    /// </summary>
    protected TAgent Agent { get; private set; }
    /// <summary>
    /// The subscription being requested (may not be the same as the agent's subscription if we go up)
    /// </summary>
    protected SubscriptionSpecifier? RequestSubscription { get; private set; }

    public EngineBusinessService(TEntitiesRepository entitiesRepository, ILogger logger, IApiKeyHasher apiKeyHasher, IOptions<OidcConfig> oidcConfig,
        IOptions<EmailConfig> emailConfigAccessor, TSubscriptionCache subscriptionCache, TMailFormatter mailFormatter, IMailSender mailSender,
        IOptions<GeneralConfig> generalConfig, TParentIntegrationHelper parentIntegrationHelper, TModelConverter modelConverter,
        IBlobStorage<TBlobStorageFolders> blobStorage, TRoleAuthorizationService roleAuthorizationService, IChildMapperProvider<TSubscriptionModel,
            TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> childRoleMapperProvider, IGrantIdUserService grantIdUserService, IStringLocalizerHelper stringLocalizerHelper,
        IHttpContextAccessor httpContextAccessor)
    {
        // Stores the injected collaborators only; no request context is set here, so Agent and
        // RequestSubscription stay null until InitializeAsync runs.
        EntitiesRepository = entitiesRepository;
        Logger = logger;
        ApiKeyHasher = apiKeyHasher;
        OidcConfig = oidcConfig;
        EmailConfig = emailConfigAccessor;
        SubscriptionCache = subscriptionCache;
        MailFormatter = mailFormatter;
        MailSender = mailSender;
        GeneralConfig = generalConfig;
        ParentIntegrationHelper = parentIntegrationHelper;
        ModelConverter = modelConverter;
        BlobStorage = blobStorage;
        RoleAuthorizationService = roleAuthorizationService;
        ChildRoleMapperProvider = childRoleMapperProvider;
        GrantIdUserService = grantIdUserService;
        StringLocalizerHelper = stringLocalizerHelper;
        // The accessor is kept rather than a context, so AddEvent reads the current HttpContext
        // each time it records an event.
        this.httpContextAccessor = httpContextAccessor;
        // Our overridable string localizer for this service (these scoped services can be overridden)
        StringLocalizer = stringLocalizerHelper.GetOverridableStringLocalizer<EngineBusinessService<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService,
            TSubscriptionMapper, TSubscriptionCache, TMailFormatter, TModelConverter,
            TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
            TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes,
            TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>>();

        // Model errors etc...
        ModelErrors = new();
    }

    // Every subscription from GetSubscriptionsAsync is converted to a model and passed through the
    // child namespace's mapper; any subscription for which the mapper returns null is dropped from
    // the result.
    public virtual async Task<IEnumerable<EngineSubscriptionModel>> GetSubscriptionsForChildAsync(string childNamespace)
    {
        var roots = await GetSubscriptionsAsync();
        // The mapper is resolved before the sequence is built, so a failing lookup for the
        // namespace surfaces here and not later when the caller enumerates.
        var mapper = ChildRoleMapperProvider.GetRequiredMapper(childNamespace);
        // Select and Where are deferred: conversion and mapping run only when the returned
        // sequence is enumerated, and run again on each enumeration.
        return roots.Select((s) =>
        {
            var model = ModelConverter.ToModel(s);
            return mapper.GetChildSubscriptionModel(model);
        }).Where((m) => m != null);
    }

    // Unlike the list variant, an unknown id gives a response whose Model is null rather than an
    // error.
    public virtual async Task<ParentIntegrationResponse<EngineSubscriptionModel>> GetSubscriptionForChildAsync(Guid id, string childNamespace)
    {
        var sub = await EntitiesRepository.GetSubscriptionAsync(id);
        if (sub == null)
        {
            return new ParentIntegrationResponse<EngineSubscriptionModel> { Model = null };
        }
        // Resolved only after the subscription is found, so an unknown id returns before any
        // mapper lookup happens for the namespace.
        var mapper = ChildRoleMapperProvider.GetRequiredMapper(childNamespace);
        var model = ModelConverter.ToModel(sub);
        // The mapper may itself return null, which also leaves Model null in the response.
        var childModel = mapper.GetChildSubscriptionModel(model);
        return new ParentIntegrationResponse<EngineSubscriptionModel>
        {
            Model = childModel
        };
    }

    /// <summary>
    /// Initializes the business service (for the initial requesting agent)
    /// </summary>
    public virtual async Task InitializeAsync(Guid agentId, SubscriptionSpecifier? requestSubscription)
    {
        // Loads the agent entity by id and hands it to the overload below, which sets the request
        // context.
        TAgent agent = await EntitiesRepository.GetRequiredAgentAsync(agentId);
        await InitializeAsync(agent, requestSubscription);
    }
    
    // Only records the agent and requested subscription; nothing is validated or loaded, and a
    // null requestSubscription leaves the subscription guards failing and GetEventsAsync
    // unfiltered.
    public virtual Task InitializeAsync(TAgent agent, SubscriptionSpecifier? requestSubscription)
    {
        Agent = agent;
        RequestSubscription = requestSubscription;
        return Task.CompletedTask;
    }

    public virtual async Task<TAgent> GetAgentAsync(Guid id)
    {
        // A missing agent becomes an ApiException with the common NotFound code mapped into
        // TErrorCodes, instead of a null return.
        var d = await EntitiesRepository.GetAgentAsync(id);
        if (d == null)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.NotFound.TransformEnum<CommonErrorCodes, TErrorCodes>(), $"Agent not found: {id}");
        }
        return d;
    }

    // Returns one entry per requested id, with null for ids that match no agent; duplicate ids
    // collapse into a single dictionary key.
    public virtual async Task<Dictionary<Guid, AgentModel?>> BulkGetAgentsAsync(IEnumerable<Guid> ids)
    {
        // One database query loads all matching agents; the loop below then pairs them with ids in
        // memory.
        var agents = await EntitiesRepository.Agents.Where(a => ids.Contains(a.Id)).ToListAsync();
        var dict = new Dictionary<Guid, AgentModel?>();
        foreach (var id in ids)
        {
            // Linear search over the loaded list for each id, so cost grows with ids times
            // matches; fine for small batches.
            var b = agents.FirstOrDefault((a) => a.Id == id);
            dict[id] = b != null ? ModelConverter.ToModel(b) : null;
        }
        return dict;
    }

    // Opens the stored upload from the Uploads folder; the caller owns and must dispose the
    // returned stream.
    public virtual async Task<Stream> OpenUploadAsync(Guid id)
    {
        try
        {
            // The common Uploads folder value is cast into the application's folder enum to name
            // the container.
            var containerName = CommonBlobStorageFolders.Uploads.Cast<TBlobStorageFolders>();
            return await BlobStorage.OpenReadAsync(containerName, id);
        }
        catch (BlobNotFoundException)
        {
            // Only a missing blob is translated into an ApiException with the BlobNotFound code;
            // other storage errors propagate unchanged.
            throw new ApiException<TErrorCodes>(CommonErrorCodes.BlobNotFound.Cast<TErrorCodes>(),
                $"Could not find a previously uploaded file with id {id}");
        }
    }

    // Reads the whole upload into memory through OpenUploadAsync, so a missing blob raises the
    // same BlobNotFound error; both streams are disposed when done.
    public virtual async Task<byte[]> GetUploadAsync(Guid id)
    {
        using (var uploadStream = await OpenUploadAsync(id))
        {
            using (var uploadBuffer = new MemoryStream())
            {
                await uploadStream.CopyToAsync(uploadBuffer);
                return uploadBuffer.ToArray();
            }
        }
    }

    // Rewrites each stored data protection key so its encrypted secret names XmlEncryptor as the
    // decryptor type; keys without an encryptedSecret element are left as they are.
    public virtual async Task NormalizeDataProtectionKeysAsync(bool saveChanges = true)
    {
        // Element names must be qualified with the data protection XML namespace, otherwise
        // Descendants below would match nothing.
        XNamespace xns = "http://schemas.asp.net/2015/03/dataProtection";    // Data protection namespace (we can't use data protection helpers here because not every application uses Microsoft's implementation)
        // The assembly-qualified name is what the decryptorType attribute stores, so it is
        // computed once and written into every matching key.
        var xmlEncryptor = typeof(XmlEncryptor).AssemblyQualifiedName;
        foreach (DataProtectionKey key in EntitiesRepository.Context.DataProtectionKeys)
        {
            // Whitespace is preserved on parse and formatting disabled on write, so the stored XML
            // changes only in the attribute value.
            var xdoc = XDocument.Parse(key.Xml, LoadOptions.PreserveWhitespace);
            var encryptedSecret = xdoc.Descendants(xns + "encryptedSecret").FirstOrDefault();
            if (encryptedSecret != null)
            {
                // A secret without decryptorType throws a plain Exception and aborts the loop
                // before SaveChangesAsync, so keys already edited in this pass are not persisted
                // by this call.
                var decryptorTypeAttr = encryptedSecret.Attribute("decryptorType") ??
                    throw new Exception("Cannot find decryptorType attribute");
                decryptorTypeAttr.Value = xmlEncryptor;
                // Assigning the serialized XML back to the tracked entity is what lets
                // SaveChangesAsync, here or in the caller, write the change.
                key.Xml = xdoc.ToString(SaveOptions.DisableFormatting);
            }
        }
        // Passing false leaves the edits pending so the caller can save them together with other
        // changes.
        if (saveChanges)
        {
            await EntitiesRepository.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Ensures that a subscription is specified in the request
    /// </summary>
    public virtual void EnsureSubscriptionSpecified()
    {
        // Throws the SubscriptionRequired error when InitializeAsync was given no subscription or
        // has not run.
        if (RequestSubscription == null)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.SubscriptionRequired.TransformEnum<CommonErrorCodes, TErrorCodes>(),
                $"You must specify a subscription");
        }
    }

    /// <summary>
    /// Ensures that a subscription is specified in the request and that it's not the special root subscription
    /// </summary>
    protected virtual void EnsureNormalSubscriptionSpecified()
    {
        // Runs the null check first, so RequestSubscription.Value below cannot be reached while
        // RequestSubscription is null.
        EnsureSubscriptionSpecified();
        // A root specifier is rejected with RootSubscriptionNotAllowed; any other subscription
        // passes.
        if (RequestSubscription.Value.IsRoot)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.RootSubscriptionNotAllowed.TransformEnum<CommonErrorCodes, TErrorCodes>(),
                $"You cannot specify the root subscription");
        }
    }

    /// <summary>
    /// Ensures that the root subscription is the one specified in the request
    /// </summary>
    protected virtual void EnsureRootSubscriptionSpecified()
    {
        // Same null check as above, after which only the root specifier passes; anything else
        // fails with NotAllowed.
        EnsureSubscriptionSpecified();
        if (!RequestSubscription.Value.IsRoot)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.NotAllowed.TransformEnum<CommonErrorCodes, TErrorCodes>(),
                $"You must specify the root subscription");
        }
    }

    /// <summary>
    /// Ensures that a given root-level permission set is valid
    /// </summary>
    protected virtual void EnsureRootAuthorizationDataIsValid(TRootAuthorizationData authorizationData)
    {
        // Do nothing
    }

    /// <summary>
    /// Maps an application to its model, with its accesses.
    /// </summary>
    protected virtual ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles> MapApplicationModel(TApplication app, bool includeDeletedAccesses)
    {
        // A null AppSubscriptions collection is treated as empty, so the model gets an empty
        // access list rather than a null one.
        var accesses = (app.AppSubscriptions ?? new List<TSubscriptionAccess>()).Select(s => ModelConverter.ToModel(s));
        // RequestSubscription is passed to the converter along with the mapped accesses.
        return ModelConverter.ToModel(app, RequestSubscription, accesses);
    }

    /// <summary>
    /// Ensures that a given missing singleton permission set (role "assignment") is valid
    /// </summary>
    protected virtual void EnsureAuthorizationDataIsValid(TAuthorizationData authorizationData)
    {
        // Do nothing
    }

    // Returns the current agent as a user, or throws NotAllowed for any non-user agent type such
    // as an application.
    protected TUser GetUserAgent()
    {
        // Dereferences Agent, so this fails if InitializeAsync has not run.
        if (Agent.Type != AgentTypes.User)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.NotAllowed.TransformEnum<CommonErrorCodes, TErrorCodes>(),
                $"This operation can only be performed by users");
        }
        // The agent type was checked just above, so this cast matches TUser whenever the agent
        // entity is of that type.
        return (TUser)(object)Agent;
    }

    /// <summary>
    /// Adds a new event to the system for the current agent
    /// </summary>
    protected virtual void AddEvent(TEventTypes type, TEntityTypes entityType, Guid entityId,
        SubscriptionSpecifier subscription, string? details = null)
    {
        // With no current HTTP context, for example outside a request, IP and port are recorded as
        // null.
        var context = httpContextAccessor.HttpContext;
        string? ip = context?.Connection.RemoteIpAddress?.ToString();
        int? port = context?.Connection.RemotePort;
        // The event is attributed to the current Agent and only added through the repository; it
        // is persisted when the caller saves, as UpdateAgentLockStatusAsync does right after
        // adding one.
        EntitiesRepository.AddEntity(Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>.Create(Agent, type,
            entityType, entityId, subscription, details, ip, port));
    }

    /// <summary>
    /// Adds a new event about a root-level change (recorded against the root subscription)
    /// </summary>
    protected virtual void AddEvent(TEventTypes type, TEntityTypes entityType, Guid entityId, string? details)
    {
        // Root-level changes are always filed under SubscriptionSpecifier.Root regardless of the
        // requested subscription.
        AddEvent(type, entityType, entityId, SubscriptionSpecifier.Root, details);
    }

    protected virtual void AddEvent(TEventTypes type, TApplication app, string? details = null)
    {
        // Application events are filed under the application's own subscription, not the requested
        // one.
        AddEvent(type, CommonEntityTypes.Application.TransformEnum<CommonEntityTypes, TEntityTypes>(), app.Id, app.SubscriptionSpecifier, details);
    }
    protected virtual void AddEvent(TEventTypes type, TSubscription sub, string? details = null)
    {
        // Subscription events are filed under the root subscription, since they describe the
        // subscription itself.
        AddEvent(type, CommonEntityTypes.Subscription.TransformEnum<CommonEntityTypes, TEntityTypes>(), sub.Id, SubscriptionSpecifier.Root, details);
    }
    protected virtual void AddEvent(TEventTypes type, TApplicationKey appKey)
    {
        // Key events are recorded against the owning application, with the key id and description
        // in details; appKey.Application must be loaded to read its subscription.
        AddEvent(type, CommonEntityTypes.Application.TransformEnum<CommonEntityTypes, TEntityTypes>(), appKey.ApplicationId, appKey.Application.SubscriptionSpecifier,
            $"KeyId: {appKey.Id}, KeyDescription: {appKey.Description}");
    }
    protected virtual void AddEvent(TEventTypes type, Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite, string? details = null)
    {
        // Invite events use the Invite entity type and the invite's own subscription.
        AddEvent(type, CommonEntityTypes.Invite.TransformEnum<CommonEntityTypes, TEntityTypes>(), invite.Id, invite.SubscriptionSpecifier, details);
    }

    /// <summary>
    /// Adds a model error
    /// </summary>
    /// <param name="key">The key (aka model)</param>
    /// <param name="error">The error message</param>
    public void AddModelError(string key, string error)
    {
        // Errors accumulate per key: the first error creates the list and later ones with the same
        // key are appended, duplicates included.
        if (!ModelErrors.ContainsKey(key))
        {
            ModelErrors[key] = new List<string> { error };
        }
        else
        {
            ModelErrors[key].Add(error);
        }
    }

    /// <summary>
    /// Same as the other method, but uses indices to be able to report multiple elements on the same model
    /// </summary>
    public void AddIndexedModelError(string model, int index, string error)
    {
        // Builds keys such as "Items[2]" for model "Items" and index 2, so errors for different
        // elements stay apart.
        AddModelError($"{model}[{index}]", error);
    }

    /// <summary>
    /// Same as the other method, but uses indices and a property to be able to report multiple properties on multiple elements on the same model
    /// </summary>
    public void AddIndexedModelError(string model, int index, string property, string error)
    {
        // For model "Users", index 1 and property "Email" the key becomes "Users[1].Email".
        AddModelError($"{model}[{index}].{property}", error);
    }

    /// <summary>
    /// Ensures that there are no more model errors
    /// </summary>
    public void EnsureValidModel()
    {
        // Throws every collected error at once; the dictionary is not cleared here, so errors stay
        // set after the throw.
        if (ModelErrors.Count > 0)
        {
            throw new ModelValidationException(ModelErrors);
        }
    }

    /// <summary>
    /// Sets an agent's lock status (when locked, no login or API actions are possible)
    /// </summary>
    public virtual async Task UpdateAgentLockStatusAsync(TAgent agent, UpdateAgentLockStatusRequest request)
    {
        // Nothing happens when the agent is already in the requested state: no event and no save.
        if (agent.IsLocked != request.Lock)
        {
            // The flag is set before the type check, so an unsupported agent type leaves it
            // changed in memory when the exception below is thrown, though it is not saved by this
            // call.
            agent.IsLocked = request.Lock;
            if (agent is TUser user)
            {
                // Users and applications get distinct lock and unlock event types; both are filed
                // under the root subscription with the request description as details.
                AddEvent(request.Lock ? CommonEventTypes.UserLocked.Cast<TEventTypes>() : CommonEventTypes.UserUnlocked.Cast<TEventTypes>(), user.EntityType, user.Id, SubscriptionSpecifier.Root, request.Description);
            }
            else if (agent is TApplication app)
            {
                AddEvent(request.Lock ? CommonEventTypes.ApplicationLocked.Cast<TEventTypes>() : CommonEventTypes.ApplicationUnlocked.Cast<TEventTypes>(), app.EntityType, app.Id, SubscriptionSpecifier.Root, request.Description);
            }
            else
            {
                throw new NotImplementedException("Unexpected agent type when updating agent lock status");
            }
            // Saves the lock change and the pending event in one call.
            await EntitiesRepository.SaveChangesAsync();
        }
    }

    // Maps the application's entity type onto the common types to choose a loader; types with no
    // common case return null instead of throwing.
    public virtual async Task<object?> GetEntityAsync(TEntityTypes type, Guid id)
    {
        var commonType = type.TransformEnum<TEntityTypes, CommonEntityTypes>();
        switch (commonType)
        {
            case CommonEntityTypes.Subscription:
                return await GetSubscriptionAsync(id);
            case CommonEntityTypes.User:
                return await GetUserAsync(id);
            case CommonEntityTypes.Application:
                return await GetApplicationAsync(id);
            case CommonEntityTypes.Invite:
                return await GetInviteAsync(id);
            default:
                return null;
        }
    }

    // The entity must match the given type, since each case casts it directly and a mismatch
    // throws InvalidCastException.
    public virtual string? GetName(TEntityTypes type, object entity)
    {
        var commonType = type.TransformEnum<TEntityTypes, CommonEntityTypes>();
        switch (commonType)
        {
            case CommonEntityTypes.Subscription:
                var sub = (ISubscription)entity;
                // A subscription's alias is preferred; its Name is used only when the alias is
                // null or empty.
                return string.IsNullOrEmpty(sub.Alias) ? sub.Name : sub.Alias;
            case CommonEntityTypes.User:
                var user = (TUser)entity;
                return user.Name;
            case CommonEntityTypes.Application:
                var app = (TApplication)entity;
                return app.Name;
            case CommonEntityTypes.Invite:
                var invite = (Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>)entity;
                // Invites have no name field here, so the email address stands in as their display
                // name.
                return invite.EmailAddress;
            default:
                return null;
        }
    }

    // Returns one page of events with the total count of the unpaged, filtered query.
    public virtual async Task<PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>> GetEventsAsync(PaginatedSearchParams searchParams)
    {
        IQueryable<Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>> query = EntitiesRepository.Events;
        // With a requested subscription only its events are returned; with none the query covers
        // events from every subscription.
        if (RequestSubscription != null)
        {
            query = query.Where((e) => e.SubscriptionId == RequestSubscription.Value.DbSubscriptionId);
        }
        // Ordering by Id before paging keeps page boundaries stable; the direction comes from
        // searchParams.Order.
        query = query.OrderBy((i) => i.Id, searchParams.Order);
        // Counted before Skip and Take, so with 45 matching events, Offset 20 and Limit 10 the
        // page holds events 21 to 30 while count is 45.
        int count = await query.CountAsync();
        // Paging runs in the database; conversion to models happens in memory on the loaded page.
        IEnumerable<EventModel<TEventTypes, TEntityTypes>?> items = (await query.Skip(searchParams.Offset).Take(searchParams.Limit)
            .ToListAsync()).Select((i) => ModelConverter.ToModel(i));
        return new PaginatedSearchResponse<EventModel<TEventTypes, TEntityTypes>>(items, count);
    }
}
