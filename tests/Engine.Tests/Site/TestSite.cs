/*
 * Declares the test site's concrete types: enums for roles, root roles and blob folders, the
 * stored entities, the data and model classes, and one subclass per engine service. Each subclass
 * fixes the engine's generic type arguments to these types. Most of them only pass constructor
 * arguments through. The site's own behavior lies in the role-to-permission rule, in how a
 * subscription is filled from SubscriptionData, and in the schema initializer. The type arguments
 * must agree across classes: BusinessService, for example, names the same EntitiesRepository,
 * SubscriptionCache and ParentIntegrationHelper types that its constructor takes.
 */
using System.Net.Http.Headers;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Grant.Id.Client;

// The smallest site that joins the engine: its own entity, model and service types over the engine's generic
// bases, with the engine's common enums. The tests start it as a site's Program/Startup does.
namespace Engine.Tests.Site;

/// <summary>
/// Numeric values are given explicitly, so each role keeps its number regardless of member order.
/// </summary>
public enum Roles { Admin = 0, Member = 1 }
public enum RootRoles { Owner = 0, Reader = 1 }
/// <summary>
/// Folders start at 1, so AppCerts, Assets and ServerHeartbeats are 2, 3 and 4.
/// </summary>
public enum BlobStorageFolders { Uploads = 1, AppCerts, Assets, ServerHeartbeats }

public class Subscription : EngineSubscription, ISubscription
{
    private string name;
    /// <summary>
    /// Setting Name also sets NormalizedName through DbNormalize. A null name gives a null
    /// normalized name, because of the null-conditional call.
    /// </summary>
    public string Name { get => name; set { name = value; NormalizedName = value?.DbNormalize(); } }
    /// <summary>
    /// The private setter means only the Name setter changes it.
    /// </summary>
    public string NormalizedName { get; private set; }
    public string Alias { get; set; }
}

public class SubscriptionAccess : EngineSubscriptionAccess<Subscription, Roles> { }

/// <summary>
/// Abstract base shared by User and Application; it fixes the engine Agent's type arguments once
/// for both.
/// </summary>
public abstract class Agent : Agent<Subscription, SubscriptionAccess, CommonEntityTypes, Roles, RootRoles> { }

public class User : Agent, IUser<Subscription, SubscriptionAccess, CommonEntityTypes, Roles, RootRoles>
{
    private string emailAddress;
    public override AgentTypes Type => AgentTypes.User;
    public override CommonEntityTypes EntityType => CommonEntityTypes.User;
    public string Subject { get; set; }
    /// <summary>
    /// Same pattern as Name: setting the address refreshes NormalizedEmailAddress, and a null
    /// address leaves it null.
    /// </summary>
    public string EmailAddress { get => emailAddress; set { emailAddress = value; NormalizedEmailAddress = value?.DbNormalize(); } }
    public string NormalizedEmailAddress { get; private set; }
    /// <summary>
    /// These three NotMapped properties are not stored as columns.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped] public List<SubscriptionAccess> InheritedSubscriptions { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Guid? ParentId { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped] public IEnumerable<string> ParentRootRoles { get; set; }
}

public class Application : Agent, IApplication<Subscription, SubscriptionAccess, CommonEntityTypes, Roles, RootRoles>
{
    public override AgentTypes Type => AgentTypes.Application;
    public override CommonEntityTypes EntityType => CommonEntityTypes.Application;
    public Guid? SubscriptionId { get; set; }
    public Subscription Subscription { get; set; }
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public SubscriptionSpecifier SubscriptionSpecifier { get => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId); set => SubscriptionId = value.DbSubscriptionId; }
    public bool IsDeleted { get; set; }
    public string GrantAppId { get; set; }
}

public class ApplicationKey : EngineApplicationKey<Subscription, Agent, Application, SubscriptionAccess, CommonEntityTypes, Roles, RootRoles> { }

public class SubscriptionData
{
    public string Name { get; set; }
    public string Alias { get; set; }
}

public class AuthorizationData : EngineAuthorizationData<Roles> { }
public class RootAuthorizationData : EngineRootAuthorizationData<RootRoles> { }
public class SubscriptionModel : EngineSubscriptionModel { }
public class SubscriptionAccessModel : EngineSubscriptionAccessModel<Roles> { }
/// <summary>
/// An access model that also carries the model of the subscription it grants access to.
/// </summary>
public class SubscriptionAccessDetailedModel : SubscriptionAccessModel, ISubscriptionAccessDetailedModel<SubscriptionModel>
{
    public SubscriptionModel Subscription { get; set; }
}
public class UserData : EngineUserData<AuthorizationData, RootAuthorizationData, Roles, RootRoles> { }
public class UserModel : EngineUserModel<SubscriptionAccessModel, RootRoles> { }

/// <summary>
/// Abstract: PostgresDbContext is the concrete context, while the repository and the initializer
/// take AppDbContext.
/// </summary>
public abstract class AppDbContext : EngineDbContext<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, AuthorizationData,
    RootAuthorizationData, CommonEventTypes, CommonEntityTypes, Roles, RootRoles>
{
    protected AppDbContext(DbContextOptions options) : base(options) { }
}

public class PostgresDbContext : AppDbContext
{
    /// <summary>
    /// Takes options typed on its own class, as EF Core expects for a context resolved by that
    /// type.
    /// </summary>
    public PostgresDbContext(DbContextOptions<PostgresDbContext> options) : base(options) { }
}

public class EntitiesRepository : EngineEntitiesRepository<AppDbContext, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    AuthorizationData, RootAuthorizationData, CommonEventTypes, CommonEntityTypes, Roles, RootRoles>
{
    public EntitiesRepository(AppDbContext dbContext, IOptions<ParentConfig> parentConfig) : base(dbContext, parentConfig) { }
}

public class SubscriptionMapper : EngineSubscriptionMapper<Subscription, Agent, Application, SubscriptionAccess, ApplicationKey, AuthorizationData,
    RootAuthorizationData, CommonEntityTypes, Roles, RootRoles> { }

/// <summary>What the test site's roles allow: Admin and the Owner root role everything, Member and Reader reading.</summary>
public class RoleAuthorizationService : EngineRoleAuthorizationService<SubscriptionMapper, Subscription, Agent, Application, SubscriptionAccess,
    ApplicationKey, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, CommonEntityTypes, Roles, RootRoles, CommonPermissions>
{
    public RoleAuthorizationService(SubscriptionMapper subMapper) : base(subMapper) { }

    /// <summary>
    /// Any role at all that is neither Admin nor Owner gives exactly Read and View. A user with
    /// both role lists empty gets no permission.
    /// </summary>
    protected override IEnumerable<CommonPermissions> GetSubscriptionPermissionsFromRoles(IEnumerable<Roles> subRoles, IEnumerable<RootRoles> rootRoles, SubscriptionSpecifier sub)
    {
        if (subRoles.Contains(Roles.Admin) || rootRoles.Contains(RootRoles.Owner))
        {
            return Enum.GetValues<CommonPermissions>();
        }
        return subRoles.Any() || rootRoles.Any() ? [CommonPermissions.Read, CommonPermissions.View] : [];
    }
}

public class SubscriptionCache : EngineSubscriptionCache<EntitiesRepository, AppDbContext, Subscription, Agent, User, Application, SubscriptionAccess,
    ApplicationKey, AuthorizationData, RootAuthorizationData, CommonEventTypes, CommonEntityTypes, Roles, RootRoles>
{
    public SubscriptionCache(IServiceProvider serviceProvider) : base(serviceProvider) { }
}

public class MailFormatter : EngineMailFormatter<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, CommonEventTypes,
    CommonEntityTypes, Roles, RootRoles>
{
    public MailFormatter(IOptions<GeneralConfig> configAccessor, IOptions<LabelsConfig> labelsAccessor, IResourceLoader resourceLoader,
        IThemeProvider themeProvider, IStringLocalizerHelper localizerHelper, ApplicationManager appManager)
        : base(configAccessor, labelsAccessor, resourceLoader, themeProvider, localizerHelper, appManager) { }
}

public class ModelConverter : EngineModelConverter<Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel,
    UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, CommonEventTypes, CommonEntityTypes,
    Roles, RootRoles>
{
    /// <summary>
    /// Takes the child mapper provider, whose default mapper passes roles to child models by name.
    /// </summary>
    public ModelConverter(IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider)
        : base(childRoleMapperProvider) { }
}

public class ParentIntegrationHelper : EngineParentIntegrationHelper<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper,
    SubscriptionCache, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionModel, UserModel, AuthorizationData,
    RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, CommonEventTypes, CommonEntityTypes, CommonErrorCodes, Roles,
    RootRoles, CommonPermissions>
{
    public ParentIntegrationHelper(IOptions<ParentConfig> configuration, IOptions<GeneralConfig> generalConfig, IGrantIdSubscription grantIdSubscription,
        SubscriptionCache subscriptionCache, IServiceProvider serviceProvider, RoleAuthorizationService roleAuthorizationService)
        : base(configuration, generalConfig, grantIdSubscription, subscriptionCache, serviceProvider, roleAuthorizationService) { }
}

public class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache,
    MailFormatter, ModelConverter, ParentIntegrationHelper, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey, SubscriptionData,
    SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
    CommonEventTypes, CommonEntityTypes, CommonErrorCodes, Roles, RootRoles, CommonPermissions, BlobStorageFolders>
{
    public BusinessService(EntitiesRepository entitiesRepository, ILogger<BusinessService> logger, IApiKeyHasher apiKeyHasher, IOptions<OidcConfig> oidcConfig,
        IOptions<EmailConfig> emailConfigAccessor, SubscriptionCache subscriptionCache, MailFormatter mailFormatter, IMailSender mailSender,
        IOptions<GeneralConfig> generalConfig, ParentIntegrationHelper parentIntegrationHelper, ModelConverter modelConverter,
        IBlobStorage<BlobStorageFolders> blobStorage, RoleAuthorizationService roleAuthorizationService,
        IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
        IGrantIdUserService grantIdUserService, IStringLocalizerHelper stringLocalizerHelper, IHttpContextAccessor httpContextAccessor)
        : base(entitiesRepository, logger, apiKeyHasher, oidcConfig, emailConfigAccessor, subscriptionCache, mailFormatter, mailSender, generalConfig,
            parentIntegrationHelper, modelConverter, blobStorage, roleAuthorizationService, childRoleMapperProvider, grantIdUserService, stringLocalizerHelper,
            httpContextAccessor) { }

    /// <summary>
    /// Goes through the Name setter, so NormalizedName is refreshed along with Name and Alias.
    /// </summary>
    protected override void FillSubscriptionFromData(Subscription sub, SubscriptionData data)
    {
        sub.Name = data.Name;
        sub.Alias = data.Alias;
    }

    /// <summary>
    /// The data carries no id, so a new random one is given before the fields are copied.
    /// </summary>
    protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionData data)
    {
        var sub = new Subscription { Id = Guid.NewGuid() };
        FillSubscriptionFromData(sub, data);
        return sub;
    }
}

public class PostAuthenticationMiddleware : EnginePostAuthenticationMiddleware<BusinessService, EntitiesRepository, AppDbContext, RoleAuthorizationService,
    SubscriptionMapper, SubscriptionCache, ParentIntegrationHelper, Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
    SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel,
    SubscriptionAccessDetailedModel, CommonEventTypes, CommonEntityTypes, CommonErrorCodes, Roles, RootRoles, CommonPermissions>
{
    public PostAuthenticationMiddleware(EntitiesRepository entitiesRepository, ILogger<PostAuthenticationMiddleware> logger,
        ParentIntegrationHelper parentIntegrationHelper, BusinessService businessService, IOptions<MelsanoSpaOptions> spaOptions,
        IOptions<GeneralConfig> generalConfig, IMemoryCache memoryCache, SubscriptionCache subscriptionCache)
        : base(entitiesRepository, logger, parentIntegrationHelper, businessService, spaOptions, generalConfig, memoryCache, subscriptionCache) { }
}

/// <summary>
/// The test site has no migrations of its own: its initializer creates the engine's tables in the database that the
/// engine's start has just migrated (which, with no migrations, creates the database only).
/// </summary>
public class SchemaInitializer : IApplicationInitializer
{
    private readonly AppDbContext db;
    public SchemaInitializer(AppDbContext db) => this.db = db;

    public void Run()
    {
        // Creates the engine's tables from the model only when Subscriptions is absent, so a later
        // start against the same database does nothing. The column is named Value, as EF Core's
        // SqlQueryRaw on a scalar type requires.
        if (db.Database.SqlQueryRaw<int>("select count(*)::int as \"Value\" from information_schema.tables where table_name = 'Subscriptions'").AsEnumerable().First() == 0)
        {
            db.GetService<IRelationalDatabaseCreator>().CreateTables();
        }
    }
}
