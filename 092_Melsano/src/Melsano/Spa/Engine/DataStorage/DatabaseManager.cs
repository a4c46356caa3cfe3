/*
 * Collects database providers and shared DbContext setup actions, then wires the chosen provider
 * into dependency injection and runs migrations at startup. Configuration calls (AddProvider,
 * UseSingleProvider, ConfigureDbContext) must come first. ConfigureServices then registers each
 * provider's DbContext, or only the single provider's, and picks one provider by name from
 * configuration or connection strings. It also registers Hangfire and the comb provider for that
 * provider. Initialize, InstallHangfire and GetAppDbContext use the provider picked there, so
 * ConfigureServices must run before them. DataStorageBuilder is a fluent wrapper that forwards to
 * the manager, and IDatabaseProvider is the contract each provider implements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hangfire;
using Hangfire.PostgreSql;
using Hangfire.SqlServer;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Melsano.Spa.Engine.DataStorage
{
    /// <summary>
    /// ConfigureServices registers this instance as a singleton, so runtime code resolves the same
    /// object that holds selectedProvider.
    /// </summary>
    internal class DatabaseManager<TAppDbContext>
        where TAppDbContext : DbContext
    {
        private IConfiguration _configuration;

        /// <summary>
        /// Top-level configuration keys containing this marker hold provider-specific connection
        /// strings: the text before it is a provider name and the text after it is the connection
        /// string name.
        /// </summary>
        const string UnprocessedConnectionStringMarker = "CONNSTR_";

        /// <summary>
        /// Read on first use; if the General section is missing, a default GeneralConfig is used.
        /// </summary>
        private readonly Lazy<GeneralConfig> generalConfig;

        /// <summary>
        /// Run in the order added, after the built-in options in configureDbContext.
        /// </summary>
        private readonly List<Action<DbContextOptionsBuilder>> genericDbContextSetupActions;
        private readonly List<IDatabaseProvider<TAppDbContext>> providers;
        /// <summary>
        /// Set only by UseSingleProvider; when set, ConfigureServices registers only this
        /// provider's DbContext.
        /// </summary>
        private IDatabaseProvider<TAppDbContext>? singleProvider;
        /// <summary>
        /// Set by isDefault or UseSingleProvider; if neither is used, ConfigureServices falls back
        /// to the first provider added.
        /// </summary>
        private IDatabaseProvider<TAppDbContext>? defaultProvider;
        /// <summary>
        /// Assigned only in ConfigureServices; the runtime methods dereference it with no null
        /// check.
        /// </summary>
        private IDatabaseProvider<TAppDbContext>? selectedProvider;

        #region Configuration

        public DatabaseManager(IConfiguration configuration)
        {
            _configuration = configuration;
            generalConfig = new Lazy<GeneralConfig>(
                () => _configuration.GetSection("General").Get<GeneralConfig>() ?? new GeneralConfig());
            genericDbContextSetupActions = new List<Action<DbContextOptionsBuilder>>();
            providers = new List<IDatabaseProvider<TAppDbContext>>();
        }

        public void ConfigureDbContext(Action<DbContextOptionsBuilder> setupAction)
        {
            genericDbContextSetupActions.Add(setupAction);
        }

        /// <summary>
        /// Configures the manager to use potentially multiple database providers,
        /// with the specified provider as the default if isDefault is set.
        /// </summary>
        public void AddProvider(IDatabaseProvider<TAppDbContext> provider, bool isDefault = false)
        {
            providers.Add(provider);

            // A later provider added with isDefault replaces an earlier default, so the last one
            // wins.
            if (isDefault) defaultProvider = provider;
        }

        /// <summary>
        /// Configures the manager to use potentially multiple database providers,
        /// with the specified provider as the default if isDefault is set.
        /// </summary>
        public void AddProvider<TProvider>(bool isDefault = false)
            where TProvider : IDatabaseProvider<TAppDbContext>
        {
            // Prefers a public constructor taking IConfiguration and passes the manager's
            // configuration. Otherwise it uses the parameterless constructor, and Activator throws
            // MissingMethodException if there is none.
            var provider = 
                typeof(TProvider).GetConstructor(new[] { typeof(IConfiguration) }) is { } ctor
                ? (IDatabaseProvider<TAppDbContext>)ctor.Invoke(new object[] { _configuration })
                : Activator.CreateInstance<TProvider>()!;

            AddProvider(provider, isDefault);
        }

        /// <summary>
        /// Configures the manager to use a single database provider.
        /// This must be the only database provider configured.
        /// </summary>
        public void UseSingleProvider(IDatabaseProvider<TAppDbContext> provider)
        {
            providers.Add(provider);
            // Other providers already added stay in the list, so they can still be matched by name
            // when the provider is selected, but their DbContexts are not registered.
            singleProvider = defaultProvider = provider;
        }

        #endregion Configuration

        #region Setup

        public void ConfigureServices(IServiceCollection services)
        {
            if (providers.Count == 0)
                throw new InvalidOperationException("No database providers are configured");

            // Must be set before getDatabaseProviderName runs, because its fallbacks read
            // defaultProvider.Name.
            defaultProvider ??= providers[0];

            services.AddSingleton(this);

            if (singleProvider is { } sp)
            {
                // Single-provider mode uses only the DefaultConnection lookup, not the
                // per-provider naming convention, and adds no scoped TAppDbContext factory.
                sp.AddDbContext(services, getConnectionString(), configureDbContext);
            }
            else
            {
                // Setup all database providers
                foreach (var provider in providers)
                    provider.AddDbContext(
                        services,
                        getProviderConnectionString(provider),
                        configureDbContext);

                // Setup the app database context
                services.AddScoped((svcs) => GetAppDbContext(svcs));
            }

            // Select the database provider that we use
            var dpn = getDatabaseProviderName();
            // If the name matches no provider by name, alias or invariant name, startup fails
            // here.
            if (!tryGetProvider(dpn, out selectedProvider))
                throw new NotSupportedException($"Unsupported data storage provider: '{dpn}'");

            // Hangfire gets the connection string through the per-provider convention, even in
            // single-provider mode.
            selectedProvider.AddHangfire(services, getProviderConnectionString(selectedProvider), generalConfig.Value);
            selectedProvider.AddCombProvider(services);
        }

        private void configureDbContext(DbContextOptionsBuilder options)
        {
            // The built-in options are applied before the user actions, so a ConfigureDbContext
            // action can override them.
            if (generalConfig.Value.EnableSensitiveDataLogging) options.EnableSensitiveDataLogging(true);
            options.ConfigureWarnings((warnings) => 
                warnings.Ignore(CoreEventId.PossibleIncorrectRequiredNavigationWithQueryFilterInteractionWarning));
            foreach (var setupAction in genericDbContextSetupActions)
                setupAction(options);
        }

        /// <summary>
        /// A non-empty DefaultConnection is used for every provider. Otherwise the provider's names
        /// are tried in order: Name, Alias, then invariant names. For example, a provider named
        /// "Postgres" with alias "pg" tries ConnectionStrings:Postgres, then a top-level key ending
        /// in CONNSTR_Postgres, and only then the same two lookups for "pg".
        /// </summary>
        private string? getProviderConnectionString(IDatabaseProvider<TAppDbContext> provider)
        {
            // Get the default connection string
            var result = getConnectionString();

            // If a default is provided, use it
            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            // Otherwise, see if one is provided by convention
            foreach (var providerName in getProviderNames(provider))
            {
                result = getConnectionString(providerName);
                if (!string.IsNullOrEmpty(result)) return result;
            }

            // Not found
            return null;
        }

        /// <summary>
        /// Null or empty names are dropped, and a null invariant-name list counts as empty.
        /// </summary>
        private static IEnumerable<string> getProviderNames(IDatabaseProvider<TAppDbContext> provider) =>
            new[] { provider.Name, provider.Alias }
                .Concat(provider.ProviderInvariantNames ?? Array.Empty<string>())
                .Where(n => !string.IsNullOrEmpty(n));

        private string? getConnectionString(string? name = null) => getConnectionString(name, out _);
        /// <summary>
        /// Looks in ConnectionStrings:{name} first, with the provider name read from
        /// ConnectionStrings:{name}_ProviderName. Otherwise it takes the first top-level key ending
        /// with CONNSTR_{name}, ignoring case, and reads the provider name from the key prefix. For
        /// example, AbcCONNSTR_DefaultConnection gives provider "Abc". Only top-level keys are
        /// searched.
        /// </summary>
        private string? getConnectionString(string? name, out string? providerName)
        {
            name ??= "DefaultConnection";

            // First, look for the connection string in the config under ConnectionStrings
            if (_configuration.GetConnectionString(name) is var resultCS && !string.IsNullOrEmpty(resultCS))
            {
                providerName = _configuration.GetConnectionString(name + "_ProviderName");
                return resultCS;
            }

            // The ConnectionStrings section of the config treats all values like strings and converts them into a flat string collection
            // This isn't suitable for getting the provider-specific connection strings, because Configuration.GetSection.Get<Dictionary>
            // doesn't seem to work -- the root section gets bound, but no children are returned. That's why we need to iterate the configuration here.
            else if (_configuration.GetChildren() is var children
                && children.FirstOrDefault(c => c.Key.EndsWith($"{UnprocessedConnectionStringMarker}{name}", StringComparison.OrdinalIgnoreCase)) is { } providerSpecificCSSection)
            {
                providerName = providerSpecificCSSection.Key.Substring(0, providerSpecificCSSection.Key.IndexOf(UnprocessedConnectionStringMarker));
                return providerSpecificCSSection.Value;
            }
            else
            {
                providerName = null;
                return null;
            }
        }

        /// <summary>
        /// Resolution order: General:DatabaseProvider; then the provider named with the default
        /// connection string, or the default provider; then the first configured connection string
        /// whose name matches a provider; finally the default provider.
        /// </summary>
        private string getDatabaseProviderName()
        {
            // Check configuration first, because this overrides automatic providers
            if (!string.IsNullOrEmpty(generalConfig.Value.DatabaseProvider))
            {
                return generalConfig.Value.DatabaseProvider;
            }

            // Next, see if there is a default connection string with an explicitly specified provider
            if (!string.IsNullOrEmpty(getConnectionString(null, out var dcsProviderName)))
            {
                if (string.IsNullOrEmpty(dcsProviderName))
                {
                    // defaultProvider is non-null here because ConfigureServices assigns it before
                    // calling this method.
                    return defaultProvider.Name;
                }
                else return dcsProviderName;
            }

            // Otherwise, evaluate the connection strings and take the first one that corresponds to a known provider,
            // in order of their configuration
            var possibleProviderNames = new List<string>();

            // Connection string names are used as candidate provider names, matching the
            // convention in getProviderConnectionString.
            possibleProviderNames
                .AddRange(_configuration.GetSection("ConnectionStrings")
                    .GetChildren()
                    .Where(s => !string.IsNullOrEmpty(s.Value))
                    .Select(s => s.Key));

            possibleProviderNames
                .AddRange(_configuration.GetChildren()
                    .Where(s => s.Key.Contains(UnprocessedConnectionStringMarker) && !string.IsNullOrEmpty(s.Value))
                    .Select(s =>
                    {
                        var key = s.Key;
                        // For AbcCONNSTR_Postgres, markerPos is 3 + 8 = 11, so the candidate is
                        // "Postgres". Contains and IndexOf match the marker case-sensitively here.
                        var markerPos = s.Key.IndexOf(UnprocessedConnectionStringMarker) + UnprocessedConnectionStringMarker.Length;
                        return key.Substring(markerPos, key.Length - markerPos);
                    }));

            if (possibleProviderNames.Count > 0)
            {
                // If no candidate matches a provider, the first one is returned anyway, so
                // ConfigureServices throws an exception that names it.
                return possibleProviderNames.FirstOrDefault(n => tryGetProvider(n, out _)) ?? possibleProviderNames[0];
            }

            return defaultProvider.Name;
        }

        /// <summary>
        /// Finds the configured database provider whose name, alias or invariant names
        /// match the given name, ignoring case.
        /// </summary>
        private bool tryGetProvider(string name, out IDatabaseProvider<TAppDbContext>? provider)
        {
            // Providers are checked in the order they were added, and the first match wins.
            provider = providers.FirstOrDefault(p => DatabaseManager<TAppDbContext>.getProviderNames(p).Any(n => name.Equals(n, StringComparison.OrdinalIgnoreCase)));

            return provider != null;
        }

        #endregion Setup

        #region Runtime

        /// <summary>
        /// Needs a scoped service provider, because the context is resolved through the selected
        /// provider. With automatic updates on, it migrates and then installs Hangfire without
        /// heavy migrations. With them off, it only refuses to start when migrations are pending
        /// and does not touch Hangfire.
        /// </summary>
        public void Initialize(IServiceProvider scopedServiceProvider)
        {
            var dbContext = GetAppDbContext(scopedServiceProvider);

            if (generalConfig.Value.AutoUpdateDatabase)
            {
                dbContext.Database.Migrate();
                InstallHangfire(dbContext.Database, false);
            }
            else
            {
                if (dbContext.Database.GetPendingMigrations().Any()) 
                    throw new InvalidOperationException("There are pending database migrations and automatic database updates are disabled");
            }
        }

        public void InstallHangfire(DatabaseFacade database, bool forceHeavyMigrations)
        {
            // Works only after ConfigureServices has assigned selectedProvider.
            selectedProvider!.InstallHangfire(database, forceHeavyMigrations);
        }

        public TAppDbContext GetAppDbContext(IServiceProvider scopedServiceProvider)
        {
            // Also backs the scoped TAppDbContext registration, so resolving TAppDbContext goes
            // through the provider selected at startup.
            return selectedProvider!.GetDbContext(scopedServiceProvider);
        }

        #endregion Runtime
    }

    /// <summary>
    /// Each method forwards to the manager and returns the builder for chaining. The constructor is
    /// internal, so instances are created inside the assembly.
    /// </summary>
    public class DataStorageBuilder<TAppDbContext>
        where TAppDbContext : DbContext
    {
        private readonly DatabaseManager<TAppDbContext> dbManager;
        private readonly IConfiguration configuration;

        internal DataStorageBuilder(DatabaseManager<TAppDbContext> dbManager, IConfiguration configuration)
        {
            this.dbManager = dbManager;
            this.configuration = configuration;
        }

        public DataStorageBuilder<TAppDbContext> ConfigureDbContext(Action<DbContextOptionsBuilder> setupAction)
        {
            dbManager.ConfigureDbContext(setupAction);
            return this;
        }

        public DataStorageBuilder<TAppDbContext> UseSingleProvider(IDatabaseProvider<TAppDbContext> provider)
        {
            dbManager.UseSingleProvider(provider);

            return this;
        }

        public DataStorageBuilder<TAppDbContext> AddProvider(IDatabaseProvider<TAppDbContext> provider, bool isDefault = false)
        {
            dbManager.AddProvider(provider, isDefault);

            return this;
        }

        public DataStorageBuilder<TAppDbContext> AddProvider<TProvider>(bool isDefault = false)
        where TProvider : IDatabaseProvider<TAppDbContext>
        {
            dbManager.AddProvider<TProvider>(isDefault);

            return this;
        }

        public DataStorageBuilder<TAppDbContext> AddSqlServer<TDbContext>(
            Action<SqlServerDbContextOptionsBuilder>? sqlServerSetupAction = null,
            Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
            Action<SqlServerStorageOptions>? hangfireSetupAction = null,
            bool isDefault = true)
            where TDbContext : TAppDbContext
        {
            // isDefault defaults to true here, unlike AddPostgres, so SQL Server becomes the
            // default unless a later call adds another provider with isDefault.
            dbManager.AddProvider(
                new SqlServerDatabaseProvider<TAppDbContext, TDbContext>(
                    configuration, sqlServerSetupAction, dbContextSetupAction, hangfireSetupAction), isDefault);

            return this;
        }

        public DataStorageBuilder<TAppDbContext> AddPostgres<TDbContext>(
            Action<NpgsqlDbContextOptionsBuilder>? postgresSetupAction = null,
            Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
            Action<PostgreSqlStorageOptions>? hangfireSetupAction = null,
            bool isDefault = false)
            where TDbContext : TAppDbContext
        {
            dbManager.AddProvider(
                new PostgresDatabaseProvider<TAppDbContext, TDbContext>(
                    postgresSetupAction, dbContextSetupAction, hangfireSetupAction), isDefault);

            return this;
        }
    }

    /// <summary>
    /// Name, Alias and ProviderInvariantNames are matched case-insensitively when selecting a
    /// provider and looking up its connection string.
    /// </summary>
    public interface IDatabaseProvider<TAppDbContext>
    {
        string Name { get; }
        string Alias { get; }
        /// <summary>
        /// Defaults to no invariant names unless an implementation overrides it.
        /// </summary>
        public IEnumerable<string> ProviderInvariantNames => Array.Empty<string>();

        /// <summary>
        /// The connection string may be null if no lookup found one; genericSetupAction carries the
        /// manager's shared DbContext options.
        /// </summary>
        void AddDbContext(IServiceCollection services, string? connectionString, Action<DbContextOptionsBuilder> genericSetupAction);
        TAppDbContext GetDbContext(IServiceProvider scopedServiceProvider);
        /// <summary>
        /// Called only for the selected provider.
        /// </summary>
        void AddHangfire(IServiceCollection services, string? connectionString, GeneralConfig generalConfig);
        void InstallHangfire(DatabaseFacade database, bool forceHeavyMigrations);
        void AddCombProvider(IServiceCollection services);
    }
}
