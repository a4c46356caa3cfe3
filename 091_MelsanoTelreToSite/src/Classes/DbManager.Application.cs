/*
 * Serves as the application's database manager for ApplicationDbContext. It reads its auto-update
 * switch and update timeout from appSettings, and treats the database as initialized once any user
 * exists. When the base Check reports the database ready, OnOk may start the job server and
 * registers callbacks for a set of settings. A single long-running task polls the settings table
 * and calls a setting's callback whenever its stored value differs from the last one seen.
 * RefreshSettings and the polling loop share two wait handles, so a caller can block until one
 * full polling pass has finished.
 */
using Hangfire;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Migrations;
using Microsoft.AspNet.Identity.EntityFramework;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes {

    /// <summary>
    /// Manages the database in this application.
    /// </summary>
    public class DbManager : DbManager<ApplicationDbContext> {

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps each watched setting to its change callback; the polling loop reads it on every
        /// pass, so settings added later are picked up on the next pass.
        /// </summary>
        private ConcurrentDictionary<Settings, Action<Settings, string>> monitoredSettings = new ConcurrentDictionary<Settings, Action<Settings, string>>();
        private Task settingsMonitorTask;
        private object settingsMonitorTaskMutex = new object();

        /// <summary>
        /// Read on every wait, so a new value takes effect from the next wait between passes.
        /// </summary>
        public TimeSpan SettingsRefreshInterval = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Auto-reset: one Set wakes the polling loop for a single early pass.
        /// </summary>
        private EventWaitHandle updateRequestedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Manual-reset: stays signalled after a pass until RefreshSettings resets it, so several
        /// waiters can see the same completion.
        /// </summary>
        private EventWaitHandle updateCompletedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

        protected override bool AutoUpdate {
            get {
                bool value;
                // A missing or unparseable "AutoUpdateDatabase" value turns auto-update off.
                if (bool.TryParse(ConfigurationManager.AppSettings["AutoUpdateDatabase"], out value)) {
                    return value;
                }
                return false;
            }
        }

        protected override TimeSpan UpdateTimeout {
            get {
                TimeSpan value;
                // TimeSpan syntax, e.g. "00:10:00" gives 10 minutes; any other value falls back to
                // the base default of 5 minutes.
                if (TimeSpan.TryParse(ConfigurationManager.AppSettings["DatabaseUpdateTimeout"], out value)) {
                    return value;
                }
                return base.UpdateTimeout;
            }
        }

        protected override DbMigrationsConfiguration<ApplicationDbContext> GetConfiguration() {
            return new Configuration();
        }

        protected override bool CheckInitialized(ApplicationDbContext dbContext) {
            // At least one user row is needed, so migrations alone do not make the database Ready.
            var anyUser = dbContext.Users.Any();
            return anyUser;
        }

        protected override void OnModelOk() {
            // The base Check calls this once pending migrations are gone and before
            // CheckInitialized, so seeding runs before the users test.
            new Configuration().ForceSeed();
        }

        protected override void OnOk() {
            // Runs inside the base Check lock, before Ok is set to true.
            if (Global.ProcessBackgroundJobs) {
                JobServer.Start();
            }

            monitorSetting(Settings.SdkLicense, (k, v) => {
                Global.TrySetSdkLicense(Convert.FromBase64String(v));
            });
            monitorSetting(Settings.IsOnPremises, (k, v) => {
                Global.IsOnPremises = bool.Parse(v);
            });

            // All four storage settings share one reset, so a change to any of them rebuilds the
            // storage service.
            monitorSetting(Settings.StorageDefinition, (k, v) => {
                Global.ResetStorageService(k);
            });
            monitorSetting(Settings.StorageConnectionString, (k, v) => {
                Global.ResetStorageService(k);
            });
            monitorSetting(Settings.StorageEndpoint, (k, v) => {
                Global.ResetStorageService(k);
            });
            monitorSetting(Settings.StorageAccessKeyId, (k, v) => {
                Global.ResetStorageService(k);
            });
            monitorSetting(Settings.CacheConnectionString, (k, v) => {
                Global.ResetCacheConfiguration(k);
            });

            // Blocks until a pass has run with every callback above registered, so Global reflects
            // the stored values before Check reports Ready.
            RefreshSettings();
        }

        private void monitorSetting(Settings setting, Action<Settings, string> onChanged) {
            logger.Trace("Now monitoring setting {0}", setting);
            // Registering the same setting again replaces its callback instead of adding a second
            // one.
            monitoredSettings.AddOrUpdate(setting, onChanged, (s, a) => onChanged);
            // Double-checked locking makes sure that only one polling task is ever started, even
            // when several threads register at once.
            if (settingsMonitorTask == null) {
                lock (settingsMonitorTaskMutex) {
                    if (settingsMonitorTask == null) {
                        settingsMonitorTask = Task.Factory.StartNew(monitorSettings, TaskCreationOptions.LongRunning);
                    }
                }
            }
        }

        private void monitorSettings() {
            // Last value seen per setting, owned by the loop thread alone. On the first pass every
            // old value is null, so a setting missing from the table does not trigger its
            // callback, while a stored value does.
            var monitoredValues = new Dictionary<Settings, string>();
            while (true) {
                try {
                logger.Trace("Refreshing settings cache");
                using (var dbContext = new ApplicationDbContext()) {
                    var settingRecords = dbContext.SettingsTable.ToList();
                    foreach (var monitoredSetting in monitoredSettings) {
                        // Rows are matched by the enum member's name, so a setting is found only
                        // if its row key equals that name.
                        var settingRecord = settingRecords.FirstOrDefault(s => s.Key == monitoredSetting.Key.ToString());
                        string newValue = settingRecord?.Value;
                        string oldValue;
                        if (!monitoredValues.TryGetValue(monitoredSetting.Key, out oldValue)) {
                            oldValue = null;
                        }
                        if (newValue != oldValue) {
                            var from = oldValue ?? "(null)";
                            var to = newValue ?? "(null)";
                            // Both sides are masked, so neither the old nor the new value of a
                            // sensitive setting reaches the log.
                            if (monitoredSetting.Key.IsSensitive()) {
                                from = to = "[hidden sensitive data]";
                            }
                            logger.Info($"Setting {monitoredSetting.Key} changed: {from} -> {to}");
                            try {
                                monitoredSetting.Value(monitoredSetting.Key, newValue);
                            }
                            catch (Exception ex) {
                                logger.Error(ex, $"Error processing new value for setting {monitoredSetting.Key} (change: {from} -> {to})");
                            }
                        }
                        // Stored even if the callback threw, so a failing value is not retried
                        // until it changes again.
                        monitoredValues[monitoredSetting.Key] = newValue;
                    }
                    logger.Trace("Settings cache refresh completed");
                    updateCompletedEvent.Set();
                    // Clears any request already pending, then sleeps until the interval passes or
                    // RefreshSettings signals.
                    updateRequestedEvent.Reset();
                    updateRequestedEvent.WaitOne(SettingsRefreshInterval);
                }
                }
                catch (Exception ex) {
                    logger.Error(ex, "Error refreshing settings cache");
                    // The completed event is not set on this path, so RefreshSettings callers keep
                    // waiting until a later pass succeeds.
                    updateRequestedEvent.WaitOne(SettingsRefreshInterval);
                }
            }
        }
        /// <summary>
        /// Needs the polling task to be running, which monitorSetting starts; with no task, nothing
        /// ever sets the completed event.
        /// </summary>
        public void RefreshSettings() {
            logger.Trace("Waiting for settings cache refresh");
            updateCompletedEvent.Reset();
            // Signals and waits atomically, so the pass that wakes the caller starts after the
            // completed event was reset.
            WaitHandle.SignalAndWait(updateRequestedEvent, updateCompletedEvent);
            logger.Trace("Done waiting for settings cache refresh");
        }
    }
}
