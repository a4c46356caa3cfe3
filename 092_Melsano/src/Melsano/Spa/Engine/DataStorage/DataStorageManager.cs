/*
 * Collects database providers and DbContext setup actions, then in ConfigureServices registers
 * each provider's DbContext, chooses one provider from configuration and registers Hangfire for
 * it. Connection strings come from the ConnectionStrings section or from top-level keys containing
 * the CONNSTR_ marker, where the text before the marker is the provider name. AddProvider,
 * UseSingleProvider and ConfigureDbContext must run before ConfigureServices. Initialize,
 * InstallHangfire and GetAppDbContext read selectedProvider, which only ConfigureServices assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Spa.Engine.DataStorage
{
    internal class DataStorageManager<TAppDbContext>
        where TAppDbContext : DbContext
    {
        /// <summary>
        /// Splits a key into parts: for the key "XCONNSTR_Main", "X" is read as the provider name
        /// and "Main" as the connection name.
        /// </summary>
        private const string UnprocessedConnectionStringMarker = "CONNSTR_";
        private readonly IConfiguration configuration;
        /// <summary>
        /// Lazy, so the General section is bound once, on first use. A missing section yields a
        /// GeneralConfig with default values.
        /// </summary>
        private readonly Lazy<GeneralConfig> generalConfig;

        private readonly List<Action<DbContextOptionsBuilder>> genericDbContextSetupActions =
            new List<Action<DbContextOptionsBuilder>>();

        private readonly List<IDatabaseProvider<TAppDbContext>> providers =
            new List<IDatabaseProvider<TAppDbContext>>();

        /// <summary>
        /// Only UseSingleProvider sets this. When it is set, only the DefaultConnection string is
        /// used and no shared TAppDbContext factory is registered.
        /// </summary>
        private IDatabaseProvider<TAppDbContext> singleProvider;
        private IDatabaseProvider<TAppDbContext> defaultProvider;
        private IDatabaseProvider<TAppDbContext> selectedProvider;

        public DataStorageManager(IConfiguration configuration)
        {
            this.configuration = configuration;
            generalConfig = new Lazy<GeneralConfig>(() => configuration.GetSection("General").Get<GeneralConfig>() ?? new GeneralConfig());
        }

        public void ConfigureDbContext(Action<DbContextOptionsBuilder> setupAction)
        {
            genericDbContextSetupActions.Add(setupAction);
        }

        public void AddProvider(IDatabaseProvider<TAppDbContext> provider, bool isDefault = false)
        {
            providers.Add(provider);

            if (isDefault)
            {
                defaultProvider = provider;
            }
        }

        public void AddProvider<TProvider>(bool isDefault = false)
            where TProvider : IDatabaseProvider<TAppDbContext>
        {
            var ctor = typeof(TProvider).GetConstructor(new[] { typeof(IConfiguration) });
            // Prefers a constructor taking IConfiguration and otherwise falls back to the
            // parameterless constructor.
            IDatabaseProvider<TAppDbContext> provider = ctor != null ? (IDatabaseProvider<TAppDbContext>) ctor.Invoke(new object[] { configuration }) : Activator.CreateInstance<TProvider>();
            AddProvider(provider, isDefault);
        }

        public void UseSingleProvider(IDatabaseProvider<TAppDbContext> provider)
        {
            providers.Add(provider);
            // The single provider also becomes the default, replacing any earlier default. A later
            // AddProvider call with isDefault can still change the default.
            singleProvider = defaultProvider = provider;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            if (!providers.Any())
            {
                throw new Exception("No database providers are configured");
            }

            // With no explicit default, the first registered provider is used.
            if (defaultProvider == null)
            {
                defaultProvider = providers.First();
            }

            // Registers this instance so that Initialize and GetAppDbContext can be reached after
            // startup.
            services.AddSingleton(this);

            if (singleProvider != null)
            {
                singleProvider.AddDbContext(services, getConnectionString(), configureDbContext);
            }
            else
            {
                foreach (var provider in providers)
                {
                    provider.AddDbContext(
                        services,
                        getProviderConnectionString(provider),
                        configureDbContext);
                }

                // Resolving TAppDbContext is delegated to whichever provider is selected below.
                // The lambda runs at resolve time, so selectedProvider is assigned by then.
                services.AddScoped(svcs => GetAppDbContext(svcs));
            }

            var databaseProviderName = getDatabaseProviderName();

            // The name is matched case-insensitively against each provider's Name or Alias. An
            // unmatched name fails startup here.
            if (!tryGetProvider(databaseProviderName, out selectedProvider))
            {
                throw new NotSupportedException($"Unsupported data storage provider: '{databaseProviderName}'");
            }

            selectedProvider.AddHangfire(
                services,
                getProviderConnectionString(selectedProvider),
                generalConfig.Value);
        }

        /// <summary>
        /// Applied to every DbContext registration. The built-in options run first and the user
        /// actions run afterwards in registration order, so the user actions can override them.
        /// </summary>
        private void configureDbContext(DbContextOptionsBuilder options)
        {
            if (generalConfig.Value.EnableSensitiveDataLogging)
            {
                options.EnableSensitiveDataLogging();
            }

            options.ConfigureWarnings(warnings =>
            {
                warnings.Ignore(
                    CoreEventId.PossibleIncorrectRequiredNavigationWithQueryFilterInteractionWarning);
            });

            foreach (var action in genericDbContextSetupActions)
            {
                action(options);
            }
        }

        /// <summary>
        /// DefaultConnection takes precedence for every provider, then a string named after the
        /// provider, then one named after its alias. Returns null when none of these is found.
        /// </summary>
        private string? getProviderConnectionString(IDatabaseProvider<TAppDbContext> provider)
        {
            var cs = getConnectionString();

            if (!string.IsNullOrEmpty(cs))
            {
                return cs;
            }

            cs = getConnectionString(provider.Name);

            if (!string.IsNullOrEmpty(cs))
            {
                return cs;
            }

            if (!string.IsNullOrEmpty(provider.Alias))
            {
                cs = getConnectionString(provider.Alias);

                if (!string.IsNullOrEmpty(cs))
                {
                    return cs;
                }
            }

            return null;
        }

        private string? getConnectionString(string? name = null)
        {
            return getConnectionString(name, out _);
        }

        /// <summary>
        /// Looks up ConnectionStrings:name first, with its provider taken from the
        /// "name_ProviderName" entry. If that is missing, it uses the first top-level key ending in
        /// CONNSTR_name, ignoring case, and takes the key prefix as the provider.
        /// </summary>
        private string? getConnectionString(string? name, out string? providerName)
        {
            if (name == null)
            {
                name = "DefaultConnection";
            }

            var connectionString = configuration.GetConnectionString(name);

            if (!string.IsNullOrEmpty(connectionString))
            {
                providerName = configuration.GetConnectionString(name + "_ProviderName");
                return connectionString;
            }

            var unprocessedConnectionString = configuration.GetChildren()
                .FirstOrDefault(c =>
                    c.Key.EndsWith(UnprocessedConnectionStringMarker + name, StringComparison.OrdinalIgnoreCase));

            if (unprocessedConnectionString != null)
            {
                providerName = unprocessedConnectionString.Key[..unprocessedConnectionString.Key.IndexOf(UnprocessedConnectionStringMarker)];
                return unprocessedConnectionString.Value;
            }

            providerName = null;

            return null;
        }

        /// <summary>
        /// Resolution order: the explicit General DatabaseProvider setting, then the
        /// DefaultConnection provider or the default provider, then the names of any configured
        /// connection strings, and finally the default provider.
        /// </summary>
        private string getDatabaseProviderName()
        {
            if (!string.IsNullOrEmpty(generalConfig.Value.DatabaseProvider))
            {
                return generalConfig.Value.DatabaseProvider;
            }

            if (!string.IsNullOrEmpty(getConnectionString(null, out var connectionStringProvider)))
            {
                // A DefaultConnection without a provider name falls back to the default provider.
                return string.IsNullOrEmpty(connectionStringProvider) ? defaultProvider.Name : connectionStringProvider;
            }

            var names = new List<string>();
            names.AddRange(configuration.GetSection("ConnectionStrings").GetChildren().Where(s => !string.IsNullOrEmpty(s.Value)).Select(s => s.Key));
            // Takes the text after the marker, so "XCONNSTR_Main" contributes "Main".
            names.AddRange(configuration.GetChildren().Where(s => s.Key.Contains(UnprocessedConnectionStringMarker) && !string.IsNullOrEmpty(s.Value)).Select(s =>
            {
                var key = s.Key;
                var index = s.Key.IndexOf(UnprocessedConnectionStringMarker) + UnprocessedConnectionStringMarker.Length;
                return key[index..];
            }));

            if (names.Any())
            {
                // For the names ["Main", "Beta"], where only a provider called "beta" exists,
                // "Beta" is chosen. If no name matches, the first name is returned, and
                // ConfigureServices then rejects it.
                return names.FirstOrDefault(n => tryGetProvider(n, out var _)) ?? names.First();
            }

            return defaultProvider.Name;
        }

        private bool tryGetProvider(
            string name,
            out IDatabaseProvider<TAppDbContext> provider)
        {
            provider = providers.FirstOrDefault(p =>
                name.Equals(p.Name, StringComparison.OrdinalIgnoreCase)
                || name.Equals(p.Alias, StringComparison.OrdinalIgnoreCase));

            return provider != null;
        }

        /// <summary>
        /// With AutoUpdateDatabase on, this applies migrations and then installs Hangfire without
        /// forcing heavy migrations. With it off, pending migrations stop startup, and with none
        /// pending nothing is done.
        /// </summary>
        public void Initialize(IServiceProvider scopedServiceProvider)
        {
            var appDb = GetAppDbContext(scopedServiceProvider);

            if (generalConfig.Value.AutoUpdateDatabase)
            {
                appDb.Database.Migrate();
                InstallHangfire(appDb.Database, false);
            }
            else if (appDb.Database.GetPendingMigrations().Any())
            {
                throw new Exception("There are pending database migrations and automatic database updates are disabled");
            }
        }

        /// <summary>
        /// Delegates to the provider chosen in ConfigureServices.
        /// </summary>
        public void InstallHangfire(DatabaseFacade database, bool forceHeavyMigrations)
        {
            selectedProvider.InstallHangfire(database, forceHeavyMigrations);
        }

        /// <summary>
        /// Uses the selected provider's context even when several providers registered a DbContext.
        /// </summary>
        public TAppDbContext GetAppDbContext(IServiceProvider scopedServiceProvider)
        {
            return selectedProvider.GetDbContext(scopedServiceProvider);
        }
    }
}
