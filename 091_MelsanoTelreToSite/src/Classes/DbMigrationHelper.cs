/*
 * Checks a database against an Entity Framework model, applies pending Code First migrations, and
 * reports the outcome as a DatabaseStates value. CheckDatabase requires the database to exist and
 * tries an automatic migration when the model differs or metadata is missing. It then asks the
 * caller's checkInitialized delegate whether the data is present. The UpdateDatabase overloads run
 * DbMigrator, optionally on a connection built from an UpdateDatabaseModel. Each context type that
 * migrates successfully is recorded in a shared static list, which CheckDatabase consults when it
 * reports a failure.
 */
using Melsano.CommonEntityFramework;
using Npgsql;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Web.Security;

namespace Melsano.TelreTo.Site.Classes {

	public static class DbMigrationHelper {

		static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// This list is process-wide and only ever grows. It holds the context types that have
		/// migrated successfully.
		/// </summary>
		static List<Type> updatedContexts = new List<Type>();

		public static DatabaseStates CheckDatabase<TDbContext>(
			TDbContext dbContext,
			DbMigrationsConfiguration<TDbContext> configuration,
			Func<TDbContext, bool> checkInitialized
		) where TDbContext : DbContext {

			logger.Info("Checking database");

			if (!dbContext.Database.Exists()) {
				logger.Info("Database not found");
				throw new Exception("Database not found");
			}

			bool needsUpdate = false;

			bool dbIsCompatible;
			try {
				// When the database has no model metadata, CompatibleWithModel(true) throws, which
				// sends control to the catch below.
				needsUpdate = !dbContext.Database.CompatibleWithModel(true);
				dbIsCompatible = true;
				logger.Info("Database is " + (needsUpdate ? "outdated" : "up-to-date"));
			}
			catch {
				dbContext.Database.CompatibleWithModel(false); // create DatabaseMetadata
				dbIsCompatible = false;
				logger.Info("Database has no metadata");
			}

			if (!dbIsCompatible || needsUpdate) {
				logger.Info("Attempting to auto-update database");
				try {
					UpdateDatabase(configuration);
					logger.Info("Database auto-update successful");
				} catch (Exception ex) {
					logger.Warn(ex, "Auto-update database failed");
					// With metadata present the result is NeedsUpdate. Without metadata, it is
					// NotUpToDate if this context type migrated earlier in the process, and
					// UnknownState otherwise.
					if (dbIsCompatible) return DatabaseStates.NeedsUpdate;
					else if (updatedContexts.Contains(typeof(TDbContext))) return DatabaseStates.NotUpToDate;
					else return DatabaseStates.UnknownState;
				}
			}

			// This runs only when the schema was already current or the auto-update succeeded.
			bool initialized = checkInitialized(dbContext);
			logger.Info("Database data is " + (initialized ? "initialized" : "not initialized"));
			if (!initialized) {
				return DatabaseStates.NeedsInitialize;
			}

			return DatabaseStates.Ok;
		}

		public static void UpdateDatabase<TDbContext>(DbMigrationsConfiguration<TDbContext> configuration, DbConnectionInfo connectionInfo = null) where TDbContext : DbContext {
			// ContextType makes the migrator build TDbContext, and the configured target stays in
			// place unless a connection is given.
			configuration.ContextType = typeof(TDbContext);
			if (connectionInfo != null) {
				configuration.TargetDatabase = connectionInfo;
			}
			var migrator = new DbMigrator(configuration);
			// If Update throws, the context type is not recorded below.
			migrator.Update();
			lock (updatedContexts) {
				updatedContexts.Add(typeof(TDbContext));
			}
		}

		/// <summary>
		/// Input problems return false with a message. Errors from the migration itself propagate
		/// as exceptions.
		/// </summary>
		public static bool UpdateDatabase<TDbContext>(DbMigrationsConfiguration<TDbContext> configuration, TDbContext dbContext, UpdateDatabaseModel model, out string validationError) where TDbContext : DbContext {
			
			DbConnectionInfo connectionInfo;
			string providerName = ConfigurationManager.ConnectionStrings["DefaultConnection"].ProviderName;

			if (model.UseApplicationUser) {

				// A null connection makes the migration use the configuration's default target.
				connectionInfo = null;

			} else if (model.UseConnectionString) {

				if (string.IsNullOrEmpty(model.ConnectionString)) {
					validationError = "Fill the connection string";
					return false;
				}
				connectionInfo = new DbConnectionInfo(model.ConnectionString, providerName);

			} else if (model.UseCredentials) {

				if (string.IsNullOrEmpty(model.Username) || string.IsNullOrEmpty(model.Password)) {
					validationError = "Fill both the username and password";
					return false;
				}

				if (providerName == "Npgsql") {
					// Host, port and database come from the current connection, and only the user
					// and password are replaced. For example, host db1, port 5432 and database app
					// with user admin give Server=db1;port=5432;Database=app;User
					// Id=admin;Password=….
					string connectionString = string.Format("Server={0};port={1};Database={2};User Id={3};Password={4}",
						((NpgsqlConnection)dbContext.Database.Connection).Host,
						((NpgsqlConnection)dbContext.Database.Connection).Port,
						((NpgsqlConnection)dbContext.Database.Connection).Database,
						model.Username,
						model.Password);
					connectionInfo = new DbConnectionInfo(connectionString, "Npgsql");
				} else {
					// Any provider other than Npgsql gets a SQL Server style connection string.
					string connectionString = string.Format("Data Source={0};Initial Catalog={1};User Id={2};Password={3}",
						dbContext.Database.Connection.DataSource,
						dbContext.Database.Connection.Database,
						model.Username,
						model.Password);
					connectionInfo = new DbConnectionInfo(connectionString, "System.Data.SqlClient");
				}

			} else {
				// The flags are checked in order, and the first true one decides the connection.
				validationError = "Either UseApplicationUser, UseConnectionString or UseCredentials must be true";
				return false;
			}

			UpdateDatabase(configuration, connectionInfo);
			validationError = null;
			return true;
		}
	}
}
