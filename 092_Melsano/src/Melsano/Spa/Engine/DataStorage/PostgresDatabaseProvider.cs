/*
 * Plugs PostgreSQL into the engine's database abstraction. It registers the concrete DbContext
 * with Npgsql, adds COMB GUID generation, and sets up Hangfire job storage on the same connection
 * string. Each step applies the engine's defaults first and the optional caller actions
 * afterwards, so callers can override them. AddHangfire builds and keeps the storage options that
 * InstallHangfire later reads, so AddHangfire must run first.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Hangfire;
using Hangfire.PostgreSql;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using RT.Comb.AspNetCore;

namespace Melsano.Spa.Engine.DataStorage
{
    public class PostgresDatabaseProvider<TAppDbContext, TConcreteDbContext> : IDatabaseProvider<TAppDbContext>
            where TConcreteDbContext : TAppDbContext
            where TAppDbContext : DbContext
    {
        /// <summary>Action to setup postgres specific options</summary>
        protected readonly Action<NpgsqlDbContextOptionsBuilder>? PostgresSetupAction;
        /// <summary>Custom DbContext options, eg configure Context tracing, logging etc.</summary>
        protected readonly Action<DbContextOptionsBuilder>? DbContextSetupAction;
        /// <summary>Provides an opportunity to customize options during their registration.</summary>
        protected readonly Action<PostgreSqlStorageOptions>? HangfireSetupAction;

        /// <summary>Hangfire storage options needed during install of Hangfire DB</summary>
        protected PostgreSqlStorageOptions HangfireStorageOptions = default!;


        public PostgresDatabaseProvider(Action<NpgsqlDbContextOptionsBuilder>? postgresSetupAction = null,
                Action<DbContextOptionsBuilder>? dbContextSetupAction = null,
                Action<PostgreSqlStorageOptions>? hangfireSetupAction = null)
        {
            this.PostgresSetupAction = postgresSetupAction;
            this.DbContextSetupAction = dbContextSetupAction;
            this.HangfireSetupAction = hangfireSetupAction;
        }


        public virtual string Name => "Postgres";

        public virtual string Alias => "PostgreSQL";

        public virtual IEnumerable<string> ProviderInvariantNames => ["Npgsql"];


        public void AddDbContext(IServiceCollection services, string connectionString,
                Action<DbContextOptionsBuilder>? genericSetupAction)
        {
            // Only the concrete type is registered; callers reach it as TAppDbContext through
            // GetDbContext. The generic setup runs before DbContextSetupAction, so the
            // provider-specific action wins on conflicting settings.
            services.AddDbContext<TConcreteDbContext>(options =>
            {
                options.UseNpgsql(connectionString, ConfigureNpgsqlDbContext);
                
                genericSetupAction?.Invoke(options);
                DbContextSetupAction?.Invoke(options);
            });
        }


        public virtual void AddCombProvider(IServiceCollection services)
        {
            // SQL COMB provider used by SQL Server and PostgreSQL database types
            services.AddPostgreSqlCombGuidWithUnixDateTime();
        }


        protected virtual void ConfigureNpgsqlDbContext(NpgsqlDbContextOptionsBuilder sqlBuilder)
        {
            // Single-query loading is the default here. PostgresSetupAction runs afterwards and
            // may switch to split queries.
            sqlBuilder.UseQuerySplittingBehavior(QuerySplittingBehavior.SingleQuery);
            
            PostgresSetupAction?.Invoke(sqlBuilder);
        }


        public virtual TAppDbContext GetDbContext(IServiceProvider scopedServiceProvider)
        {
            // AddDbContext registers the context as scoped, so the caller must pass a scope's
            // service provider.
            return scopedServiceProvider.GetRequiredService<TConcreteDbContext>();
        }


        public virtual void AddHangfire(IServiceCollection services, string connectionString, GeneralConfig generalConfig)
        {
            // The DI-registered copy serves code that resolves PostgreSqlStorageOptions. The
            // separate instance kept in HangfireStorageOptions is the one the storage actually
            // uses and the one InstallHangfire reads.
            services.Configure<PostgreSqlStorageOptions>(options => ConfigureHangfire(options, generalConfig));
            
            HangfireStorageOptions = new PostgreSqlStorageOptions();
            ConfigureHangfire(HangfireStorageOptions, generalConfig);

            services.AddHangfire(c => c.UsePostgreSqlStorage(connectionString, HangfireStorageOptions));
        }

        protected virtual void ConfigureHangfire(PostgreSqlStorageOptions options, GeneralConfig generalConfig)
        {
            // Hangfire does not create its tables on startup; InstallHangfire does that
            // explicitly.
            options.PrepareSchemaIfNecessary = false;

            options.QueuePollInterval = generalConfig.BackgroundJobQueuePollInterval;
            

            HangfireSetupAction?.Invoke(options);
        }


        public virtual void InstallHangfire(DatabaseFacade database, bool forceHeavyMigrations)
        {
            // HangfireStorageOptions is assigned only in AddHangfire, so that method must have run
            // first or this throws NullReferenceException. The schema name comes from the same
            // options the storage uses.
            var dbConnection = database.OpenNpgsqlConnection();
            PostgreSqlObjectsInstaller.Install(dbConnection, HangfireStorageOptions.SchemaName);
        }
    }
}
