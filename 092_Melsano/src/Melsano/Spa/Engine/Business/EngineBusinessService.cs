using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dict = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using Grant.Id.Client;
using System.Security.Cryptography;

namespace Melsano.Spa.Engine.Business;

/// <summary>
/// This abstract class defines the core of the business layer.
/// The class also informs the derived class as well as other classes about
/// what classes it is written for.
/// </summary>
/// <typeparam name="TEntitiesRepository">Definition of the entities repository</typeparam>
/// <typeparam name="TAppDbContext">Definition of the entity database context</typeparam>
/// <typeparam name="TRoleAuthorizationService">Definition of the role authorization service</typeparam>
/// <typeparam name="TSubscriptionMapper">Definition of the subscription mapper service</typeparam>
/// <typeparam name="TSubscriptionCache">Definition of the subscription cache service</typeparam>
/// <typeparam name="TMailFormatter">Definition of the mail formatter service</typeparam>
/// <typeparam name="TModelConverter">Definition of the model converter service</typeparam>
/// <typeparam name="TParentIntegrationHelper">Definition of the parent integration helper service</typeparam>
/// <typeparam name="TSubscription">Definition of the entity subscription</typeparam>
/// <typeparam name="TAgent">Definition of the entity agent</typeparam>
/// <typeparam name="TUser">Definition of the entity user</typeparam>
/// <typeparam name="TApplication">Definition of the entity application</typeparam>
/// <typeparam name="TSubscriptionAccess">Definition of the entity subscription-level agent access</typeparam>
/// <typeparam name="TApplicationKey">Definition of the entity application-level key</typeparam>
/// <typeparam name="TSubscriptionData">Definition of the subscription data value object</typeparam>
/// <typeparam name="TSubscriptionModel">Definition of the subscription model</typeparam>
/// <typeparam name="TUserData">Definition of the user data value object</typeparam>
/// <typeparam name="TUserModel">Definition of the user model</typeparam>
/// <typeparam name="TAuthorizationData">Definition of the authorization data value object</typeparam>
/// <typeparam name="TRootAuthorizationData">Definition of the root-level authorization data value object</typeparam>
/// <typeparam name="TSubscriptionAccessModel">Definition of the subscription-level access model</typeparam>
/// <typeparam name="TSubscriptionAccessDetailedModel">Definition of the subscription-level access model with additional details</typeparam>
/// <typeparam name="TEventTypes">Definition of the event types enum</typeparam>
/// <typeparam name="TEntityTypes">Definition of the entity types enum</typeparam>
/// <typeparam name="TErrorCodes">Definition of the error codes enum</typeparam>
/// <typeparam name="TRoles">Definition of the subscription-level roles enum</typeparam>
/// <typeparam name="TRootRoles">Definition of the root-level roles enum</typeparam>
/// <typeparam name="TBlobStorageFolders">Definition of the blob storage folders</typeparam>
public abstract partial class EngineBusinessService<
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TMailFormatter,
        TModelConverter,
        TParentIntegrationHelper,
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
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions,
        TBlobStorageFolders>
    : IBusinessService<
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
        TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<
        TAppDbContext,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TAppDbContext : EngineDbContext<
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<
        TSubscriptionMapper,
        TSubscription,
        TAgent,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TEntityTypes,
        TRoles,
        TRootRoles
        , TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<
        TSubscription,
        TAgent,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<
        TEntitiesRepository,
        TAppDbContext,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TMailFormatter : EngineMailFormatter<
        TSubscription,
        TAgent,
        TSubscriptionAccess,
        TAuthorizationData,
        TRootAuthorizationData,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TModelConverter : EngineModelConverter<
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionModel,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionModel,
        TUserModel,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions>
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
    protected readonly TEntitiesRepository EntitiesRepository;
    protected readonly ILogger Logger;
    protected readonly IApiKeyHasher ApiKeyHasher;
    protected readonly IOptions<OidcConfig> OidcConfig;
    protected readonly IOptions<EmailConfig> EmailConfig;
    protected readonly TSubscriptionCache SubscriptionCache;
    protected readonly TMailFormatter MailFormatter;
    protected readonly IMailSender MailSender;
    protected readonly IOptions<GeneralConfig> GeneralConfig;
    protected readonly TParentIntegrationHelper ParentIntegrationHelper;
    protected readonly TModelConverter ModelConverter;
    protected readonly IBlobStorage<TBlobStorageFolders> BlobStorage;
    protected readonly TRoleAuthorizationService RoleAuthorizationService;
    protected readonly IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> ChildRoleMapperProvider;
    protected readonly IGrantIdUserService GrantIdUserService;
    protected readonly IStringLocalizerHelper StringLocalizerHelper;
    protected readonly EngineOverridableStringLocalizer StringLocalizer;
    private readonly IHttpContextAccessor httpContextAccessor;

    protected Dict ModelErrors;

    /// <summary>
    /// Fills the subscription entity with the values of the subscription data.
    /// </summary>
    protected abstract void FillSubscriptionFromData(TSubscription sub, TSubscriptionData data);

    /// <summary>
    /// Creates a new subscription entity from the subscription data.
    /// </summary>
    protected abstract TSubscription CreateInstanceFromSubscriptionData(TSubscriptionData data);

    #region Application methods

    /// <summary>
    /// Gets all applications for the subscription, paginates and filters them and returns them as a paginated response.
    /// </summary>
    public virtual async Task<PaginatedSearchResponse<ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>>> GetApplicationsAsync(
        PaginatedSearchParams searchParams, string? name)
    {
        IQueryable<TApplication> applicationsQuery = EntitiesRepository.ActiveApplications;

        // When name is null or empty, no name filter is applied. Otherwise both sides are compared
        // in normalized form, as a substring match.
        applicationsQuery = applicationsQuery.WhereIf(!string.IsNullOrEmpty(name),
            a => a.NormalizedName.Contains(name!.DbNormalize()));

        // The SortBy value is appended after NormalizedName in the sort expression. It therefore
        // supplies what follows the field name, not the field, and the list is only ever sorted by
        // NormalizedName. When SortBy is empty, no ordering is applied before Paginate.
        var result = await applicationsQuery
            .SortIf(!string.IsNullOrEmpty(searchParams.SortBy),
                $"{nameof(IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>.NormalizedName)} {searchParams.SortBy}")
            .Paginate(searchParams.Offset, searchParams.Limit)
            .ToPaginatedResponseAsync(a => MapApplicationModel(a, false));

        return result;
    }

    /// <summary>
    /// Gets the application by ID.
    /// </summary>
    public virtual async Task<TApplication> GetApplicationAsync(Guid id)
    {
        var application = await EntitiesRepository.GetApplicationAsync(id);
        // A missing application and a soft-deleted one raise different error codes. The repository
        // lookup can return deleted rows, so the deleted check has to happen here.
        if (application == null)
        {
            throw new ApiException<TErrorCodes>(
                EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.NotFound),
                $"Application not found: {id}");
        }

        if (application.IsDeleted)
        {
            throw new ApiException<TErrorCodes>(
                EnumConversion.TransformEnum<CommonErrorCodes, TErrorCodes>(CommonErrorCodes.Deleted),
                $"The application was deleted: {id}");
        }

        return application;
    }

    /// <summary>
    /// Deletes the application and all application keys of the application. The entity is not wiped from the DB,
    /// it's just marked as deleted via condition while querying.
    /// </summary>
    public virtual async Task DeleteApplicationAsync(TApplication app)
    {
        // Keys are loaded before anything is flagged. Each delete passes saveChanges=false so that
        // one SaveChangesAsync below commits the key flags, the application flag and all events
        // together.
        var appKeys = await GetApplicationKeysAsync(app);
        foreach (var appKey in appKeys)
        {
            await DeleteApplicationKeyAsync(appKey, false);
        }

        app.IsDeleted = true;

        AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.AppDeleted), app);
        await EntitiesRepository.SaveChangesAsync();
    }

    #endregion Application methods

    #region Application key methods

    /// <summary>
    /// Gets all applications keys for the application.
    /// </summary>
    public virtual async Task<List<TApplicationKey>> GetApplicationKeysAsync(TApplication application)
    {
        // Only active keys are returned, ordered by Description.
        var keys = await EntitiesRepository.GetActiveKeysForAppAsync(application)
            .OrderBy(k => k.Description).ToListAsync();
        return keys;
    }

    /// <summary>
    /// Gets the application key by ID.
    /// </summary>
    public virtual async Task<TApplicationKey> GetApplicationKeyAsync(Guid id)
    {
        return await EntitiesRepository.GetApplicationKeyAsync(id);
    }

    /// <summary>
    /// Creates a key for the application. This key is based on a secret that is stored as a hash into the database,
    /// and the key only it is returned to the caller.
    /// This method also says when the key will expire at latest if not otherwise specified. 
    /// </summary>
    public virtual async Task<(TApplicationKey appKey, string apiKey)> CreateApplicationKeyAsync(TApplication application, string description, DateTimeOffset? expiresOn)
    {
        // When expiresOn is null, the key expires ValidityForApiKeysWithoutExpirationYears years
        // after creation. Both dates use DateTimeOffset.Now, so they carry the server's local
        // offset.
        var appKey = new TApplicationKey
        {
            Id = Guid.NewGuid(),
            Application = application,
            DateCreated = DateTimeOffset.Now,
            DateExpires = expiresOn ?? DateTimeOffset.Now.AddYears(EngineConstants.ValidityForApiKeysWithoutExpirationYears),
            Description = description,
        };

        // generate a 16-byte API key
        var subKey = new byte[16];
        // The bytes come from a cryptographic random generator, which gives 128 bits of secret.
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(subKey);
        }
        // Only the hash of the 16 random bytes is kept. Authentication can succeed only if the
        // presented bytes are hashed by the same IApiKeyHasher.
        appKey.Hash = ApiKeyHasher.HashKey(subKey);

        EntitiesRepository.AddEntity(appKey);
        AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.AppSecretCreated), appKey);
        // The save runs before the secret is encoded and returned. If the save throws, no secret
        // leaves this method.
        await EntitiesRepository.SaveChangesAsync();

        // never save the key itself, the caller is free to forget about it once it receives it.
        var key = new StructuredApiKey(appKey.Id, subKey, application.Name.RemoveDiacritics().RemoveNonAlphanumerics());

        // put the contents of the StructuredAPIkey object as a signle string into the response model
        return (appKey, key.Encode());
    }

    /// <summary>
    /// Creates a certificate-based key for the application. The certificate is stored as a whole on the blob storage. The
    /// thumbprint of the certificate is also stored on the database for faster lookup during certificate authentication. The
    /// key is returned. 
    /// This method also says when the key will expire at latest if not otherwise specified. 
    /// </summary>
    public virtual async Task<TApplicationKey> CreateApplicationPublicKeyAsync(TApplication application, byte[] certificateContent, string description, DateTimeOffset? expiresOn)
    {
        // Decoding comes first, so invalid certificate content throws before any entity is tracked
        // or any blob is written.
        var cert = certificateContent.DecodeExternalCertificate<TErrorCodes>();

        var appKey = new TApplicationKey
        {
            Id = Guid.NewGuid(),
            Application = application,
            DateCreated = DateTimeOffset.Now,
            DateExpires = expiresOn ?? DateTimeOffset.Now.AddYears(EngineConstants.ValidityForApiKeysWithoutExpirationYears),
            Description = description,
            CertificateThumbprint = EngineUtil.GetCertificateThumbprint(cert),
        };

        // appKey.Id is generated in the initializer rather than by the database, so it is already
        // known and can serve as the blob key before the save.
        EntitiesRepository.AddEntity(appKey);
        AddEvent(CommonEventTypes.AppSecretCreated.Cast<TEventTypes>(), appKey);

        // the certificate blob is saved with the specific key as the blob key, this key contains the data that is need for proper key
        // disposal: consider also the accompanying DeleteApplicationKeyAsync, in which both the database gets flagged, and the blob gets deleted
        await BlobStorage.PutAsync(CommonBlobStorageFolders.AppCerts.Cast<TBlobStorageFolders>(), appKey.Id, certificateContent);
        // This runs after the blob upload. If the upload throws, the key row is never saved.
        await EntitiesRepository.SaveChangesAsync();

        return appKey;
    }

    /// <summary>
    /// Deletes the application key, this application key will no longer be available when authorizing the request.
    /// </summary>
    public virtual async Task DeleteApplicationKeyAsync(TApplicationKey appKey)
    {
        await DeleteApplicationKeyAsync(appKey, true);
    }

    /// <summary>
    /// Helper function that is used when deleting a single key, or when deleting all keys for an application (the entity itself is not purged
    /// from the database, in order to verify who deleted the application and when; instead all the current keys explicitly get a delete flag).
    /// This parameter is required because when saving multiple entities and documenting events, we need to let the method know if it should
    /// save the changes or allow the method that called it to perform the actual save. 
    /// </summary>
    protected async Task DeleteApplicationKeyAsync(TApplicationKey appKey, bool saveChanges)
    {
        // Neither the event nor the flag is written unless saveChanges is true or the caller saves
        // later.
        AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.AppSecretDeleted), appKey);
        appKey.IsDeleted = true;

        // DeleteApplicationAsync passes false so that all its changes go into a single save.
        if (saveChanges)
        {
            await EntitiesRepository.SaveChangesAsync();
        }
    }

    #endregion Application key methods

    #region permissions management

    /// <summary>
    /// Checks if another application contains the same name.
    /// </summary>
    public virtual async Task<bool> IsApplicationNameAvailableAsync(string name)
    {
        EnsureSubscriptionSpecified();

        // Only non-deleted applications in the request's subscription are compared, so the name of
        // a deleted application can be reused. The comparison uses normalized names, so inputs
        // that normalize the same count as taken.
        var exists = await EntitiesRepository.Applications
            .AnyAsync(
                a => a.IsDeleted == false &&
                     a.SubscriptionId == RequestSubscription.Value.DbSubscriptionId &&
                     a.NormalizedName == name.DbNormalize());

        // Returns true when no matching application exists.
        return exists == false;
    }

    /// <summary>
    /// Updates the existing access of agent to subscription, adds the agent access to subscription if agent didn't have access to the subscription before. This method only deals with
    /// regular subscriptions, to update root access use <see cref="UpdateRootAccessAsync"/>.
    /// </summary>
    public virtual async Task UpdateSubscriptionAccessAsync(TAgent agent, TAuthorizationData data)
    {
        EnsureNormalSubscriptionSpecified();
        EnsureAuthorizationDataIsValid(data);

        // The lookup runs against the in-memory AppSubscriptions collection. That collection must
        // already contain the agent's accesses, or a second access row for the same subscription
        // would be added.
        var access = agent.AppSubscriptions.FirstOrDefault(s => s.SubscriptionId == RequestSubscription.Value.NormalSubscriptionId);
        if (access == null)
        {
            access = new TSubscriptionAccess
            {
                SubscriptionId = RequestSubscription.Value.NormalSubscriptionId,
                AgentId = agent.Id,
                Roles = data.Roles,
            };
            agent.AppSubscriptions.Add(access);
        }
        else
        {
            // Roles are replaced, not merged. The event below therefore lists the full new role
            // set.
            access.Roles = data.Roles;
        }
        // The hook runs after the roles are set and before the save, so changes made by an
        // override are committed in the same SaveChangesAsync.
        await FillAdditionalSubscriptionAuthorizationInfo(access, data);

        AddEvent(EnumConversion.TransformEnum<CommonEventTypes, TEventTypes>(CommonEventTypes.SubGrantGranted), agent.EntityType, agent.Id, RequestSubscription.Value,
            "Granted roles: " + data.Roles.JoinAsString());

        await EntitiesRepository.SaveChangesAsync();
    }

    /// <summary>
    /// Allows containing application to add additional event into the database when subscription access is modified in order to check who
    /// gave the subscription access, when and with what additional parameters.
    /// </summary>
    protected virtual Task FillAdditionalSubscriptionAuthorizationInfo(TSubscriptionAccess subAccess,
        TAuthorizationData data)
    {
        // The default does nothing. Overrides may change the access before it is saved.
        return Task.CompletedTask;
    }

    /// <summary>
    /// Updates the existing access of agent to root, adds the agent access to root if agent didn't have access to the subscription before. This method only deals with
    /// root-level subscriptions, to update regular access use <see cref="UpdateSubscriptionAccessAsync"/>.
    /// </summary>
    public virtual async Task UpdateRootAccessAsync(TAgent agent, TRootAuthorizationData data)
    {
        EnsureRootSubscriptionSpecified();
        EnsureRootAuthorizationDataIsValid(data);
        // Root roles are stored on the agent itself and replaced as a whole. No subscription
        // access row is involved.
        agent.RootRoles = data.RootRoles;

        await FillAdditionalRootAuthorizationInfo(agent, data);

        // This overload carries no subscription, unlike the subscription-level grant event.
        AddEvent(CommonEventTypes.RootGrantGranted.Cast<TEventTypes>(), agent.EntityType, agent.Id,
            "Granted roles: " + data.RootRoles.JoinAsString());
        await EntitiesRepository.SaveChangesAsync();
    }

    /// <summary>
    /// Allows containing application to add additional event into the database when root-level access is modified in order to check who
    /// gave the root grant, when and with what additional parameters.
    /// </summary>
    protected virtual Task FillAdditionalRootAuthorizationInfo(TAgent agent,
        TRootAuthorizationData data)
    {
        // The default does nothing. Overrides may change the agent before it is saved.
        return Task.CompletedTask;
    }

    #endregion permissions management

    #region parent integration methods

    /// <inheritdoc />
    public virtual async Task<PaginatedSearchResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUsersForChildAsync(
        PaginatedSearchParams parameters, string childNamespace)
    {
        // get all the users
        var users = await GetUsersAsync(parameters, false);

        // get the child-specific mapper
        var childRoleMapper = ChildRoleMapperProvider.GetRequiredMapper(childNamespace);

        // convert the users and return the response
        return new PaginatedSearchResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>
        {
            TotalCount = users.TotalCount, Items =
            users.Items.Select(u => childRoleMapper.GetChildUserModel(u, u.Subscriptions)),
        };
    }

    /// <inheritdoc />
    public virtual async Task<ParentIntegrationResponse<
        EngineUserModel<EngineSubscriptionAccessModel<string>, string>>> GetUserAccessForChildAsync(
        string subject, string childNamespace)
    {
        // find the user and check if null
        var user = await EntitiesRepository.GetUserBySubjectAsync(subject);
        // An unknown subject yields an empty response rather than an error.
        if (user == null)
        {
            return new ParentIntegrationResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>();
        }

        // if user found, retrieve all subscriptions this user has access to
        var subscriptionAccesses = await GetAgentSubscriptionsAsync(user);

        // get the child-specific mapper
        var childRoleMapper = ChildRoleMapperProvider.GetRequiredMapper(childNamespace);
        // The same access list feeds both the converter and the child mapper, so the model and the
        // child roles are built from one snapshot.
        return new ParentIntegrationResponse<EngineUserModel<EngineSubscriptionAccessModel<string>, string>>
        {
            Model = childRoleMapper.GetChildUserModel(
                ModelConverter.ToModel(user, RequestSubscription, subscriptionAccesses), subscriptionAccesses),
        };
    }

    /// <inheritdoc />
    public virtual async Task<EngineUserModel<EngineSubscriptionAccessModel<string>, string>?> GetUserAccessDetailedForChildAsync(string subject, string childNamespace)
    {
        // find the user and check if null
        var user = await EntitiesRepository.GetUserBySubjectAsync(subject);
        if (user == null)
        {
            // Here an unknown subject yields null, not an empty response object.
            return null;
        }

        // if user found, retrieve all subscriptions this user has access to
        var subscriptionAccesses = await GetAgentSubscriptionsAsync(user);

        // get the child-specific mapper
        var childRoleMapper = ChildRoleMapperProvider.GetRequiredMapper(childNamespace);
        return childRoleMapper.GetChildUserModel(
                ModelConverter.ToModel(user, RequestSubscription, subscriptionAccesses), subscriptionAccesses);
    }


    #endregion parent integration methods
}
