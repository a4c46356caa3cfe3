using Melsano.CommonEntityFramework;
using NLog;
using System;
using System.Collections;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace Melsano.TelreTo.Site.Classes {

    /// <summary>
    /// Abstract class used to manage the database in this application.
    /// </summary>
    public abstract class DbManager<TDbContext> where TDbContext : DbContext {

        private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private object checkMutex = new object();

        /// <summary>
        /// Set only through LastState, so LastCheck always stamps the moment this state was
        /// recorded.
        /// </summary>
        private DatabaseStates _lastState;
        /// <summary>
        /// Once true, the migration check is skipped on later calls; only the initialization check
        /// is repeated.
        /// </summary>
        protected bool ModelOk = false;
        /// <summary>
        /// Once true, Check returns Ready at once without locking or touching the database; nothing
        /// here resets it.
        /// </summary>
        protected bool Ok = false;
        protected bool AutoUpdateAttempted = false;
        protected bool Updated = false;

        /// <summary>
        /// Gets the timestamp of the last check.
        /// </summary>
        protected DateTimeOffset? LastCheck { get; private set; }

        /// <summary>
        /// Gets the state as determined by the last check.
        /// </summary>
        protected DatabaseStates LastState {
            // Throws until the first check has recorded a state, so callers must not read it
            // before Check has run.
            get {
                if (!LastCheck.HasValue) {
                    throw new InvalidOperationException();
                }
                return _lastState;
            }
            set {
                _lastState = value;
                LastCheck = DateTimeOffset.Now;
            }
        }


        /// <summary>
        /// Gets the minimum interval between checks to allow. The user can call Check()
        /// many times and expect a fast response (with the results of the last check), 
        /// so we need to limit the rate the checks actually happen. Default is 1 second.
        /// </summary>
        public virtual TimeSpan MinCheckInterval {
            get { return TimeSpan.FromSeconds(1); }
        }

        /// <summary>
        /// Gets whether the database model should be auto-updated when needed. Default
        /// is false.
        /// </summary>
        protected virtual bool AutoUpdate {
            get { return false; }
        }

        /// <summary>
        /// Gets the timeout for update commands. Default is 5 minutes.
        /// </summary>
        protected virtual TimeSpan UpdateTimeout {
            get { return TimeSpan.FromMinutes(5); }
        }

        /// <summary>
        /// Turns every environment variable named with the PostgreSQL prefix into an Npgsql
        /// connection string, keyed by the rest of the name; e.g.
        /// POSTGRESQLCONNSTR_DefaultConnection becomes "DefaultConnection". Run before any context
        /// is created so lookups by that name find it.
        /// </summary>
        public void ProcessConnectionStrings() {

            foreach (DictionaryEntry item in Environment.GetEnvironmentVariables()) {
                string name = (string)item.Key;
                string value = (string)item.Value;
                if (name.StartsWith(PostgreSqlPrefix, StringComparison.OrdinalIgnoreCase)) {
                    name = name.Substring(PostgreSqlPrefix.Length);
                    logger.Trace("Injecting PostgreSQL connection string \"{0}\"", name);
                    // Adding a name already present in the configured collection throws, so each
                    // name may be injected only once per process.
                    typeof(ConfigurationElementCollection).GetField("bReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ConfigurationManager.ConnectionStrings, false);
                    ConfigurationManager.ConnectionStrings.Add(new ConnectionStringSettings(name, value, "Npgsql"));
                }
            }
        }

        /// <summary>
        /// Checks the state of this database. Lazy loads and caches results 
        /// (see MinCheckInterval).
        /// </summary>
        /// <returns>True if ready to service requests, false otherwise.</returns>
        public bool Check() {
            DatabaseStates _unusedState;
            return Check(out _unusedState);
        }

        /// <summary>
        /// Checks the state of this database. Lazy loads and caches results 
        /// (see MinCheckInterval).
        /// </summary>
        /// <param name="state">The current state of the database.</param>
        /// <returns>True if ready to service requests, false otherwise.</returns>
        public bool Check(out DatabaseStates state) {

            // Fast path without the lock, since a true value is final.
            if (Ok) {
                state = DatabaseStates.Ready;
                return true;
            }

            lock (checkMutex) {

                // Checked again under the lock because another thread may have finished the check
                // while this one waited.
                if (Ok) {
                    state = DatabaseStates.Ready;
                    return true;
                }

                // Rate limit: within MinCheckInterval of the last recorded state, that state is
                // returned without querying, so frequent callers do not hit the database each
                // time.
                if (LastCheck.HasValue) {
                    TimeSpan sinceLastCheck = DateTimeOffset.Now - LastCheck.Value;
                    if (sinceLastCheck < MinCheckInterval) {
                        logger.Trace("Skipping database check");
                        state = LastState;
                        return false;
                    }
                }

                logger.Info("Checking database from context {0}", typeof(TDbContext).FullName);
                using (var dbContext = GetContext()) {
                    if (!dbContext.Database.Exists()) {
                        logger.Info("Database not found");
                        // A missing database throws instead of returning a state, and leaves
                        // LastCheck unchanged, so the next call checks again at once.
                        throw new Exception("Database not found");
                    }

                    if (!ModelOk) {
                        bool isEmpty;
                        ModelOk = checkModel(dbContext, out isEmpty);
                        if (ModelOk) {
                            OnModelOk();
                        }
                        else {
                            // After an update has run in this process, an outdated model is
                            // reported as a transient error rather than asking again for an
                            // update. With no migrations applied, the database counts as empty and
                            // needs a full update.
                            LastState = state = Updated ? DatabaseStates.TransientError :
                                isEmpty ? DatabaseStates.NeedUpdateDatabase :
                                DatabaseStates.NeedUpdateModel;
                            return false;
                        }
                    }

                    // ModelOk alone does not make Ok true; CheckInitialized must also pass, and
                    // its result is stored only once true.
                    if (!Ok) {
                        bool initialized = CheckInitialized(dbContext);
                        if (initialized) {
                            logger.Info("Database is initialized");
                            OnOk();
                            Ok = true;
                        }
                        else {
                            logger.Info("Database is not initialized");
                            LastState = state = DatabaseStates.NeedModelInit;
                            return false;
                        }
                    }

                    LastState = state = DatabaseStates.Ready;
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns true when no migrations are pending, or when a single allowed auto-update
        /// succeeds. isEmpty is only meaningful when false is returned.
        /// </summary>
        private bool checkModel(TDbContext dbContext, out bool isEmpty) {
            isEmpty = false;
            var configuration = GetConfiguration();
            configuration.ContextType = typeof(TDbContext);
            var migrator = new DbMigrator(configuration);
            if (!migrator.GetPendingMigrations().Any()) {
                logger.Info("Database model is up to date");
                return true;
            }

            logger.Info("Database model is outdated");
            // Auto-update is tried at most once per instance, even if it fails, so a failing
            // migration is not retried on every check.
            if (AutoUpdate && !AutoUpdateAttempted) {
                logger.Info("Attempting to auto-update database");
                try {
                    Update();    // respects the current connection info
                    logger.Info("Database auto-update successful");
                    return true;
                }
                catch (Exception ex) {
                    logger.Warn(ex, "Auto-update database failed");
                }
                finally {
                    // Set in finally, so both success and failure use up the attempt.
                    AutoUpdateAttempted = true;
                }
            }

            // because the auto-update failed (or isn't configured), we check if the
            // database is empty to ask the user to perform a database update
            isEmpty = !migrator.GetDatabaseMigrations().Any();
            return false;
        }

        /// <summary>
        /// Executes the database migration (or initialization).
        /// </summary>
        /// <param name="connectionInfo">The connection to update. If null, a default connection is used from the context associated with this manager.</param>
        public void Update(DbConnectionInfo connectionInfo = null) {
            var configuration = GetConfiguration();
            configuration.ContextType = typeof(TDbContext);
            if (connectionInfo != null) {
                configuration.TargetDatabase = connectionInfo;
            }
            // Fractional seconds are dropped; e.g. 90.7 seconds becomes a 90-second command
            // timeout.
            configuration.CommandTimeout = (int)UpdateTimeout.TotalSeconds;

            var migrator = new DbMigrator(configuration);
            migrator.Update();
            // Clearing LastCheck makes the next Check query again at once instead of returning a
            // cached state.
            LastCheck = null;
            Updated = true;
        }

        protected abstract DbMigrationsConfiguration<TDbContext> GetConfiguration();
        protected abstract bool CheckInitialized(TDbContext dbContext);

        /// <summary>
        /// Exactly one mode is honored, in order: application user, explicit connection string,
        /// then username and password. Returns false with a message when the chosen mode lacks
        /// input.
        /// </summary>
        public bool Update(UpdateDatabaseModel model, out string validationError) {

            DbConnectionInfo connectionInfo;

            string providerName = ConfigurationManager.ConnectionStrings["DefaultConnection"].ProviderName;

            if (model.UseApplicationUser) {
                connectionInfo = null;
            }
            else if (model.UseConnectionString) {
                if (string.IsNullOrEmpty(model.ConnectionString)) {
                    validationError = "Fill the connection string";
                    return false;
                }
                connectionInfo = new DbConnectionInfo(model.ConnectionString, providerName);
            }
            else if (model.UseCredentials) {
                if (string.IsNullOrEmpty(model.Username) || string.IsNullOrEmpty(model.Password)) {
                    validationError = "Fill both the username and password";
                    return false;
                }

                string connectionString;
                using (var dbContext = GetContext()) {
                    // For Npgsql, host, port and database come from the context's current
                    // connection, and only the user and password are replaced.
                    if (providerName == "Npgsql") {
                        NpgsqlConnection npgsqlConn;
                        if (dbContext.Database.Connection is NpgsqlConnection) {
                            npgsqlConn = (NpgsqlConnection)dbContext.Database.Connection;
                        } else {
                            throw new Exception("Could not get instance of NpgsqlConnection from database connection");
                        }
                        connectionString = $"Server={npgsqlConn.Host};port={npgsqlConn.Port};Database={npgsqlConn.Database};User Id={model.Username};Password={model.Password}";
                    } else {
                        // Other providers keep the current data source and catalog, combined with
                        // the supplied credentials.
                        connectionString = $"Data Source={dbContext.Database.Connection.DataSource};Initial Catalog={dbContext.Database.Connection.Database};User Id={model.Username};Password={model.Password}";
                    }
                }
                connectionInfo = new DbConnectionInfo(connectionString, providerName);
            }
            else {
                validationError = "Either UseApplicationUser, UseConnectionString or UseCredentials must be true";
                return false;
            }
            Update(connectionInfo);

            validationError = null;
            return true;
        }

        protected virtual void OnModelOk() {
            // do nothing by default            
        }

        protected virtual void OnOk() {
            // do nothing by default            
        }

        /// <summary>
        /// Gets a valid database context for this application.
        /// </summary>
        protected virtual TDbContext GetContext() {
            // Requires TDbContext to have a public parameterless constructor; otherwise override
            // this method.
            return Activator.CreateInstance<TDbContext>();
        }

        private const string PostgreSqlPrefix = "POSTGRESQLCONNSTR_";
    }

}
