/*
 * Registers the data-storage layer for an application DbContext derived from the engine's context.
 * A DatabaseManager is built from configuration. It is set up either with one default SQL Server
 * provider or through a DataStorageBuilder that the caller drives. The manager then registers its
 * services, and the entities repository is added as a scoped service.
 */
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.DataStorage;
using Microsoft.EntityFrameworkCore;
using Hangfire.SqlServer;
using Melsano.Spa.Api.Authorization;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoDataStorageServiceCollectionExtensions
{
    /// <summary>
    /// The generic constraints tie the repository and context to the same set of entity types, so
    /// mismatched type arguments fail at compile time. The three delegates are optional.
    /// </summary>
    public static IServiceCollection AddEngineDataStorage<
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
        TRootRoles
    >(this IServiceCollection services, IConfiguration configuration,
        Action<DataStorageBuilder<TAppDbContext>>? dataStorageSetupAction = null,
        Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
        Action<SqlServerStorageOptions>? hangfireSqlServerStorageSetupAction = null)
        where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        // Initializes a database managet to manage the Database Configuration
        var databaseManager = new DatabaseManager<TAppDbContext>(configuration);

        // With no setup action, the DbContext and Hangfire delegates are passed straight to the
        // SQL Server provider. The provider is closed over the application context for both of its
        // type arguments.
        if (dataStorageSetupAction is null)
        {
            // Sets the default single sql server provider
            databaseManager.UseSingleProvider(
                new SqlServerDatabaseProvider<TAppDbContext, TAppDbContext>(configuration,
                    null, dbContextSetupAction, hangfireSqlServerStorageSetupAction));
        }
        else
        {
            // Builds the database manager
            var builder = new DataStorageBuilder<TAppDbContext>(databaseManager, configuration);
            // The DbContext delegate is handed to the builder before the caller's action runs. The
            // Hangfire delegate is not passed anywhere in this branch.
            if (dbContextSetupAction is not null)
                builder.ConfigureDbContext(dbContextSetupAction);
            dataStorageSetupAction(builder);
        }

        // Configure the services to be injected
        databaseManager.ConfigureServices(services);

        // Registered as itself, so consumers must ask for the concrete TEntitiesRepository type;
        // one instance is created per scope.
        services.AddScoped<TEntitiesRepository>();

        return services;
    }
}
