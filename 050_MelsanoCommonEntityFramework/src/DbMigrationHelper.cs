/*
 * Checks a database against an Entity Framework model, applies pending migrations automatically
 * and reports the outcome as a DatabaseStates value. CheckDatabase tests compatibility and calls
 * UpdateDatabase when the schema is behind or has no migration metadata. It then asks a
 * caller-supplied check whether the data is initialized. UpdateDatabase runs DbMigrator and
 * records each successfully migrated context type in a shared static list, which later checks use
 * to tell a permission problem from a missing schema. The other overload turns an
 * UpdateDatabaseModel into connection details.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using NLog;

namespace Melsano.CommonEntityFramework
{
	public static class DbMigrationHelper
	{
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Lives for the whole process, so it remembers migrations across calls; writes to it are
        /// made under a lock.
        /// </summary>
        private static List<Type> updatedContexts = new List<Type>();

        public static DatabaseStates CheckDatabase<TDbContext>(TDbContext dbContext, DbMigrationsConfiguration<TDbContext> configuration, Func<TDbContext, bool> checkInitialized)
            where TDbContext:DbContext
        {
            logger.Info("Checking database");

            // Check the database exists
            if(!dbContext.Database.Exists())
            {
                logger.Info("Database not found");
                // A missing database throws instead of returning a state.
                throw new Exception("Database not found");
            }

            // Check the database is compatible with the model
            bool needsUpdate = false;
            bool databaseHasMetadata;
            bool databaseUpToDate;

            // CompatibleWithModel with throwIfNoMetadata true throws when the database has no
            // migration history. Any exception here is therefore taken as missing metadata.
            try
            {
                needsUpdate = !dbContext.Database.CompatibleWithModel(throwIfNoMetadata: true);
                databaseHasMetadata = true;
                logger.Info("Database is "+(needsUpdate?"outdated":"up-to-date"));
            }
            catch
            {
                bool expectException = dbContext.Database.CompatibleWithModel(throwIfNoMetadata: false);
                databaseHasMetadata = false;
                logger.Info("Database has no metadata");
            }

            // Update the database either as newer migrations are detected or due to missing metadata
            if(!databaseHasMetadata || needsUpdate)
            {
                logger.Info("Attempting to auto-update database");

                try
                {
                    UpdateDatabase<TDbContext>(configuration);
                    logger.Info("Database auto-update successful");
                }
                catch(Exception ex)
                {
                    // With metadata present, a failed update means Outdated. Without metadata, the
                    // result is NoAccess if this context type was migrated earlier in the process,
                    // since its tables should then exist, and otherwise NoMetadata.
                    logger.Warn(ex, "Auto-update database failed");

                    // Only report as outdated if actual outdated tables exist
                    if(databaseHasMetadata)
                        return DatabaseStates.Outdated;

                    // Only check missing tables if they were not autocreated during this application run
                    return updatedContexts.Contains(typeof(TDbContext))
                    ? DatabaseStates.NoAccess
                    : DatabaseStates.NoMetadata;
                }
            }

            // Initialize the database's data, if needed
            databaseUpToDate = checkInitialized(dbContext);

            logger.Info("Database data is "+(databaseUpToDate ? "initialized" : "not initialized"));

            // Reached only when no update was needed or the update succeeded; checkInitialized
            // then decides between OK and NotInitialized.
            return databaseUpToDate
                ? DatabaseStates.OK
                : DatabaseStates.NotInitialized;
        }

        public static void UpdateDatabase<TDbContext>(DbMigrationsConfiguration<TDbContext> configuration, DbConnectionInfo connectionInfo = null)
            where TDbContext : DbContext
        {
            // Ties the migrator to this context type. Without a connectionInfo, the
            // configuration's own target database is used.
            configuration.ContextType = typeof(TDbContext);

            if(connectionInfo != null)
                configuration.TargetDatabase = connectionInfo;

            var migrator = new DbMigrator(configuration);
            migrator.Update();

            // Recorded only after Update returns. A failed migration throws before this point, so
            // its type is not listed.
            lock(updatedContexts)
            {
                updatedContexts.Add(typeof(TDbContext));
            }
        }

        public static bool UpdateDatabase<TDbContext>(DbMigrationsConfiguration<TDbContext> configuration, TDbContext dbContext, UpdateDatabaseModel model, out string validationError)
            where TDbContext : DbContext
        {
            DbConnectionInfo connectionInfo;

            // The first true flag wins, checked in this order: application user, connection
            // string, credentials. Validation failures return false with a message rather than
            // throwing.
            if(model.UseApplicationUser)
            {
                connectionInfo = null;
            }
            else if(model.UseConnectionString)
            {
                if(string.IsNullOrEmpty(model.ConnectionString))
                {
                    validationError = "Fill the connection string";
                    return false;
                }

                connectionInfo = new DbConnectionInfo(model.ConnectionString, !string.IsNullOrEmpty(model.ProviderName)
                                                                                  ? model.ProviderName
                                                                                  : "System.Data.SqlClient");
            }
            else if(model.UseCredentials)
            {
                if(string.IsNullOrEmpty(model.Username) || string.IsNullOrEmpty(model.Password))
                {
                    validationError = "Fill both the username and password";
                    return false;
                }

                // Keeps the server and database name of the context's current connection and puts
                // in the supplied SQL login.
                var builder = new SqlConnectionStringBuilder
                {
                    DataSource = dbContext.Database.Connection.DataSource ?? string.Empty,
                    InitialCatalog = dbContext.Database.Connection.Database ?? string.Empty,
                    UserID = model.Username,
                    Password = model.Password
                };

                connectionInfo = new DbConnectionInfo(builder.ConnectionString, "System.Data.SqlClient");
            }
            else
            {
                validationError = "Either UseApplicationUser, UseConnectionString or UseCredentials must be true";
                return false;
            }

            // Migration errors are not caught here and reach the caller.
            UpdateDatabase(configuration, connectionInfo);
            validationError = null;
            return true;
        }
	}
}
