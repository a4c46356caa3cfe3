/*
 * Registers the concrete DbContext with SQL Server, COMB GUID generation and Hangfire SQL Server
 * storage. Engine defaults are applied before the optional caller actions, so callers can override
 * them. An optional CompatibilityLevel is read from the "SqlServer" configuration section on first
 * DbContext configuration. AddHangfire keeps the storage options that InstallHangfire later reads,
 * so it must be called first. InstallHangfire can switch heavy schema migrations on when asked.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Hangfire;
using Hangfire.SqlServer;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using RT.Comb.AspNetCore;

namespace Melsano.Spa.Engine.DataStorage
{
    /// <summary>
    /// Bound from the "SqlServer" section. A null CompatibilityLevel leaves EF Core's default in
    /// place.
    /// </summary>
    public class SqlServerConfig
    {
        public int? CompatibilityLevel { get; set; }
    }


    public class SqlServerDatabaseProvider<TAppDbContext, TConcreteDbContext> : IDatabaseProvider<TAppDbContext>
            where TConcreteDbContext : TAppDbContext
            where TAppDbContext : DbContext
    {
        /// <summary>SQLServer specific configuration, read from the configuration</summary>
        protected readonly Lazy<SqlServerConfig> Config;

        /// <summary>Action to setup SQLServer specific options</summary>
        protected readonly Action<SqlServerDbContextOptionsBuilder>? SqlServerSetupAction;

        /// <summary>Custom DbContext options, eg configure Context tracing, logging etc.</summary>
        protected readonly Action<DbContextOptionsBuilder>? DbContextSetupAction;

        /// <summary>Provides an opportunity to customize options during their registration.</summary>
        protected readonly Action<SqlServerStorageOptions>? HangfireSetupAction;

        /// <summary>Hangfire storage options needed during install of Hangfire DB</summary>
        protected SqlServerStorageOptions HangfireStorageOptions = default!;


        public SqlServerDatabaseProvider(IConfiguration? configuration,
                Action<SqlServerDbContextOptionsBuilder>? sqlServerSetupAction = null,
                Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
                Action<SqlServerStorageOptions>? hangfireSetupAction = null)
        {
            // Lazy defers binding until the first DbContext is configured. A null configuration
            // yields a SqlServerConfig with only default values.
            Config = new(() =>
            {
                var config = new SqlServerConfig();
                configuration?.GetSection("SqlServer").Bind(config);

                return config;
            });

            this.SqlServerSetupAction = sqlServerSetupAction;
            this.DbContextSetupAction = dbContextSetupAction;
            this.HangfireSetupAction = hangfireSetupAction;
        }


        /// <summary>
        /// Passes no configuration, so CompatibilityLevel is never set through this constructor.
        /// </summary>
        [Obsolete("Use SqlServerDatabaseProvider(IConfiguration) instead")]
        public SqlServerDatabaseProvider(
                Action<SqlServerDbContextOptionsBuilder>? sqlServerSetupAction = null,
                Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
                Action<SqlServerStorageOptions>? hangfireSetupAction = null
            ) : this(null, sqlServerSetupAction, dbContextSetupAction, hangfireSetupAction)
        { }


        public virtual string Name => "SqlServer";

        public virtual string Alias => "System.Data.SqlClient";

        public virtual IEnumerable<string> ProviderInvariantNames => ["Microsoft.Data.SqlClient"];


        public virtual void AddDbContext(IServiceCollection services, string connectionString,
                Action<DbContextOptionsBuilder>? genericSetupAction )
        {
            // The generic setup runs before DbContextSetupAction, so provider-specific settings
            // override generic ones.
            services.AddDbContext<TConcreteDbContext>(options =>
            {
                options.UseSqlServer(connectionString, ConfigureSqlServerDbContext);
                
                genericSetupAction?.Invoke(options);
                DbContextSetupAction?.Invoke(options);
            });
        }


        public virtual void AddCombProvider(IServiceCollection services)
        {
            // SQL COMB provider used by SQL Server and PostgreSQL database types
            services.AddSqlCombGuidWithUnixDateTime();
        }


        protected virtual void ConfigureSqlServerDbContext(SqlServerDbContextOptionsBuilder sqlBuilder)
        {
            // Compatibility level and single-query loading are set before SqlServerSetupAction, so
            // the action can replace either of them. For example, CompatibilityLevel 130 in
            // configuration leads to UseCompatibilityLevel(130); leaving it unset skips the call.
            if (Config.Value.CompatibilityLevel != null)
                sqlBuilder.UseCompatibilityLevel(Config.Value.CompatibilityLevel.Value);

            sqlBuilder.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery);


            SqlServerSetupAction?.Invoke(sqlBuilder);
        }


        public virtual TAppDbContext GetDbContext(IServiceProvider scopedServiceProvider)
        {
            return scopedServiceProvider.GetRequiredService<TConcreteDbContext>();
        }


        public virtual void AddHangfire(IServiceCollection services, string connectionString, GeneralConfig generalConfig)
        {
            // The DI-registered copy and the stored instance are configured the same way. The
            // stored instance is what the storage uses and what InstallHangfire reads for the
            // schema name and the heavy-migration flag.
            services.Configure<SqlServerStorageOptions>(options => ConfigureHangfire(options, generalConfig));

            HangfireStorageOptions = new SqlServerStorageOptions();
            ConfigureHangfire(HangfireStorageOptions, generalConfig);

            services.AddHangfire(c => c.UseSqlServerStorage(connectionString, HangfireStorageOptions));
        }

        protected virtual void ConfigureHangfire(SqlServerStorageOptions options, GeneralConfig generalConfig)
        {
            // Hangfire neither creates nor heavily migrates its schema on its own; InstallHangfire
            // does that. Command batches and job invisibility each get a five-minute timeout, and
            // the polling interval comes from GeneralConfig.
            options.PrepareSchemaIfNecessary = false;
            options.EnableHeavyMigrations = false;

            options.CommandBatchMaxTimeout = TimeSpan.FromMinutes(5);
            options.QueuePollInterval = generalConfig.BackgroundJobQueuePollInterval;
            options.SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5);
            options.UseRecommendedIsolationLevel = true;
            options.DisableGlobalLocks = true;

            HangfireSetupAction?.Invoke(options);
        }


        public void InstallHangfire(DatabaseFacade database, bool forceHeavyMigrations)
        {
            // Heavy migrations run if the caller forces them or if HangfireSetupAction turned them
            // back on. For example, forceHeavyMigrations false with the defaults gives false.
            // AddHangfire must have run first, since HangfireStorageOptions is null before that.
            bool heavyMigrations = forceHeavyMigrations || HangfireStorageOptions.EnableHeavyMigrations;

            var dbConnection = database.GetDbConnection();
            SqlServerObjectsInstaller.Install(dbConnection, HangfireStorageOptions.SchemaName,
                enableHeavyMigrations: heavyMigrations);
        }
    }
}
