/*
 * Specializes the engine's generic business service for this site's entities, such as
 * subscriptions, users, applications and root roles, and adds device checking through a
 * DeviceService. Subscriptions and users are built here from incoming data: subscriptions copy
 * only a name and an alias, and users get root roles only on a root request. CheckUserDeviceAsync
 * pairs the current user agent with a device check that runs on demand or when the request names a
 * device. EnsureAgentIsApplication lets callers limit an operation to application agents before
 * they use the result as an Application.
 */
using Grant.Id.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.ParentIntegration;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Psc.Site.Business;

public class BusinessService : EngineBusinessService<
    EntitiesRepository,
    AppDbContext,
    RoleAuthorizationService,
    SubscriptionMapper,
    SubscriptionCache,
    MailFormatter,
    ModelConverter,
    ParentIntegrationHelper,
    // Entity types
    Subscription,
    Agent,
    User,
    Application,
    SubscriptionAccess,
    ApplicationKey,
    // Data types
    SubscriptionData,
    SubscriptionModel,
    UserData,
    UserModel,
    // Authorization types
    AuthorizationData,
    RootAuthorizationData,
    // Access & permissions types
    SubscriptionAccessModel,
    SubscriptionAccessDetailedModel,
    EventTypes,
    EntityTypes,
    ErrorCodes,
    Roles,
    RootRoles,
    Permissions,
    // Blob storage types
    BlobStorageFolders>
{
    /// <summary>
    /// Only CheckUserDeviceAsync uses this service; the base class never receives it.
    /// </summary>
    private readonly DeviceService deviceService;

    /// <summary>
    /// Every dependency except deviceService is forwarded unchanged to the base constructor, in the
    /// base's parameter order.
    /// </summary>
    public BusinessService(
        EntitiesRepository entitiesRepository,
        ILogger<BusinessService> logger,
        IApiKeyHasher apiKeyHasher,
        IOptions<OidcConfig> oidcConfig,
        IOptions<EmailConfig> emailConfigAccessor,
        SubscriptionCache subscriptionCache,
        MailFormatter mailFormatter,
        IMailSender mailSender,
        IOptions<GeneralConfig> generalConfig,
        ParentIntegrationHelper parentIntegrationHelper,
        ModelConverter modelConverter,
        BlobStorage blobStorage,
        RoleAuthorizationService roleAuthorizationService,
        IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
        IGrantIdUserService grantIdUserService,
        IStringLocalizerHelper stringLocalizerHelper,
        DeviceService deviceService,
        Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor)
        : base(entitiesRepository, logger, apiKeyHasher, oidcConfig, emailConfigAccessor, subscriptionCache,
            mailFormatter, mailSender, generalConfig, parentIntegrationHelper, modelConverter, blobStorage,
            roleAuthorizationService, childRoleMapperProvider, grantIdUserService, stringLocalizerHelper, httpContextAccessor)
    {
        this.deviceService = deviceService;
    }

    /// <summary>
    /// Public read-only view of the base Agent, for callers outside the class hierarchy.
    /// </summary>
    public Agent CurrentAgent => Agent;

    public User UserAgent() => GetUserAgent();

    /// <summary>
    /// Only Name and Alias are copied, so any other SubscriptionData field has no effect on the
    /// entity through this path.
    /// </summary>
    protected override void FillSubscriptionFromData(Subscription sub, SubscriptionData data)
    {
        sub.Name = data.Name;
        sub.Alias = data.Alias;
    }

    /// <summary>
    /// Creation reuses FillSubscriptionFromData, so a field added there is set on both new and
    /// updated subscriptions.
    /// </summary>
    protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionData data)
    {
        var sub = new Subscription();
        FillSubscriptionFromData(sub, data);
        return sub;
    }

    /// <summary>
    /// Root roles are taken from the data only when the request's subscription is root; otherwise
    /// the list stays empty whatever was sent. For example, two roles sent through a non-root
    /// subscription give a user with none, and a root request with null Roles also gives an empty
    /// list.
    /// </summary>
    public override async Task<User> CreateUserAsync(UserData data)
    {
        var user = new User
        {
            Id = Guid.NewGuid(),
            EmailAddress = data.EmailAddress,
            Name = data.Name,
            Subject = data.Subject,
            RootRoles = RequestSubscription is { IsRoot: true }
                ? data.RootAuthorizationData.Roles ?? new List<RootRoles>()
                : new List<RootRoles>(),
            AppSubscriptions = new List<SubscriptionAccess>()
        };

        // The entity and its User_Creation event are both registered before the single
        // SaveChangesAsync call below.
        EntitiesRepository.AddEntity<User>(user);
        AddEvent(EventTypes.User_Creation, EntityTypes.User, user.Id, SubscriptionSpecifier.Root);

        await EntitiesRepository.SaveChangesAsync();

        return user;
    }

    /// <summary>
    /// Gets the current user and, when required or when the X-Device-Id header is present, ensures the device is valid
    /// </summary>
    /// <param name="request">The actual HttpRequest</param>
    /// <param name="ensureValidDevice">If device be verify or not</param>
    public async Task<(User user, Device device)> CheckUserDeviceAsync(HttpRequest request, bool ensureValidDevice = true)
    {
        var user = UserAgent();
        // With ensureValidDevice false the device is still checked if an X-Device-Id header is
        // present; only when neither holds is the returned device null.
        var device = ensureValidDevice || request.Headers.ContainsKey("X-Device-Id")
                     ? await deviceService.EnsureValidDeviceAsync(request, user, true)
                     : null;

        return (user, device);
    }

    public Application EnsureAgentIsApplication()
    {
        // The cast below depends on this check: an agent whose Type is Application is treated as
        // an Application instance; any other agent gets AgentNotAnApplication.
        if (Agent.Type is not Melsano.Spa.Api.AgentTypes.Application)
            throw new ApiException(ErrorCodes.AgentNotAnApplication, "This operation can only be performed by applications");

        return (Application)Agent;
    }

    /// <summary>
    /// This override and GetName forward to the base unchanged.
    /// </summary>
    public override async Task<object> GetEntityAsync(EntityTypes type, Guid id)
    {
        return await base.GetEntityAsync(type, id);
    }

    public override string GetName(EntityTypes type, object entity)
    {
        return base.GetName(type, entity);
    }
}
