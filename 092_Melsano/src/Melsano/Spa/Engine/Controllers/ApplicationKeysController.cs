/*
 * Exposes REST endpoints for an application's keys: listing all keys, only API keys or only public
 * keys, creating an API key or a public key from a certificate, and reading or deleting a single
 * key. Each action loads its target entity through the inherited BusinessService. It then asks the
 * authorization service about the current User on that entity before reading or changing anything.
 * Reads ask for ViewMembers and changes ask for ManageMembers. Entities are turned into API models
 * by the injected model converter before they are returned.
 */
using Melsano.Spa.Api;
using Melsano.Spa.Api.ApplicationKeys;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// Route templates below that begin with "/" replace the "api/app-keys" prefix. The list and create
/// actions therefore live under /api/applications/{appId}/..., while Get and Delete, whose
/// templates are just "{id}", resolve to api/app-keys/{id}. ASP.NET Core's default controller
/// discovery skips open generic types, so these routes exist only for a closed version of this
/// class.
/// </summary>
[Route("api/app-keys")]
[Authorize(Policy = "HasBasicPermissions")]
public class ApplicationKeysController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter,
    TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData,
    TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>
    : EngineBusinessController<TBusinessService, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes,
        TRoles, TRootRoles, TPermissions>
    where TBusinessService : class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel,
        TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles,
        TRootRoles, TPermissions>
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService : EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TSubscriptionMapper : EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData,
        TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache : EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey,
        TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter : EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel,
        TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache,
        TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData,
        TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, Entities.ISubscription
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
    private readonly IAuthorizationService auth;
    private readonly TModelConverter modelConverter;
    private readonly Commons.BlobStorage.IBlobStorage<TBlobStorageFolders> blobStorage;

    public ApplicationKeysController(TBusinessService businessService,
        IAuthorizationService auth,
        TModelConverter modelConverter,
        Commons.BlobStorage.IBlobStorage<TBlobStorageFolders> blobStorage)
        : base(businessService)
    {
        this.auth = auth;
        this.modelConverter = modelConverter;
        this.blobStorage = blobStorage;
    }

    // Returns keys of every type, since listAsync is called without a filter.
    [HttpGet("/api/applications/{appId}/keys")]
    public Task<IEnumerable<ApplicationKeyModel>> List(Guid appId)
    {
        return listAsync(appId);
    }

    [HttpGet("/api/applications/{appId}/api-keys")]
    public Task<IEnumerable<ApplicationKeyModel>> ListApi(Guid appId)
    {
        return listAsync(appId, ApplicationKeyTypes.Api);
    }

    [HttpGet("/api/applications/{appId}/public-keys")]
    public Task<IEnumerable<ApplicationKeyModel>> ListPKs(Guid appId)
    {
        return listAsync(appId, ApplicationKeyTypes.PublicKey);
    }

    // Shared by the three list actions. A null filter keeps every key; otherwise FindAll keeps
    // only keys whose Type equals the filter, so ApplicationKeyTypes.Api drops every public key
    // from the list. The Select projection is lazy, so ToModel runs when the caller enumerates the
    // result, not inside this method.
    private async Task<IEnumerable<ApplicationKeyModel>> listAsync(Guid appId, ApplicationKeyTypes? keyTypeFilter = null)
    {
        // The application is loaded first because the permission check is made against the
        // application entity, not against its individual keys.
        var app = await BusinessService.GetApplicationAsync(appId);
        await auth.RequirePermissionAsync(User, app, CommonPermissions.ViewMembers.Cast<TPermissions>());
        var keys = await BusinessService.GetApplicationKeysAsync(app);
        if (keyTypeFilter.HasValue)
        {
            keys = keys.FindAll(k => k.Type == keyTypeFilter.Value);
        }
        return keys.Select(k => modelConverter.ToModel(k));
    }

    // Creates an API key. The business service returns both the stored key entity and a separate
    // key value, and the response carries the converted entity as Info with that value placed next
    // to it as Key.
    [HttpPost("/api/applications/{appId}/api-keys")]
    public async Task<CreateApplicationApiKeyResponse> Create(Guid appId, [FromBody] CreateApplicationApiKeyRequest request)
    {
        var app = await BusinessService.GetApplicationAsync(appId);
        await auth.RequirePermissionAsync(User, app, CommonPermissions.ManageMembers.Cast<TPermissions>());
        var (apiKey, key) = await BusinessService.CreateApplicationKeyAsync(app, request.Description, request.ExpiresOn);
        return new CreateApplicationApiKeyResponse { Info = modelConverter.ToModel(apiKey), Key = key };
    }

    [HttpPost("/api/applications/{appId}/public-keys")]
    public async Task<ApplicationKeyModel> CreatePK(Guid appId, [FromBody] CreateApplicationPublicKeyRequest request)
    {
        // The certificate may arrive inline as CertificateContent or as a reference to an earlier
        // upload. The upload is read by CertificateFile.Id only when the inline content is null.
        // The null-forgiving operator does not check anything, so a request with neither field set
        // fails on that dereference.
        var certificateContent = request.CertificateContent
            ?? await BusinessService.GetUploadAsync(request.CertificateFile!.Id);
        var app = await BusinessService.GetApplicationAsync(appId);
        await auth.RequirePermissionAsync(User, app, CommonPermissions.ManageMembers.Cast<TPermissions>());
        // Unlike Create, this returns only the converted key model, with no separate key value.
        var apiKey = await BusinessService.CreateApplicationPublicKeyAsync(app, certificateContent, request.Description, request.ExpiresOn);
        return modelConverter.ToModel(apiKey);
    }

    // Reads one key by its own id. The permission is checked against the key entity itself, while
    // the list and create actions check the owning application.
    [HttpGet("{id}")]
    public async Task<ApplicationKeyModel> Get(Guid id)
    {
        var appKey = await BusinessService.GetApplicationKeyAsync(id);
        await auth.RequirePermissionAsync(User, appKey, CommonPermissions.ViewMembers.Cast<TPermissions>());
        return modelConverter.ToModel(appKey);
    }

    // Deletes a key after the same per-key check as Get, but asking for ManageMembers instead of
    // ViewMembers.
    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var appKey = await BusinessService.GetApplicationKeyAsync(id);
        await auth.RequirePermissionAsync(User, appKey, CommonPermissions.ManageMembers.Cast<TPermissions>());
        await BusinessService.DeleteApplicationKeyAsync(appKey);
    }
}
