/*
 * String keys for recurring background jobs, plus a nested Obsolete group holding identifiers that
 * are no longer current.
 */
namespace Melsano.TelreTo.Site.Jobs
{
    public static class RecurringJobIds
    {
        /// <summary>
        /// Each value equals its constant name, so the key and the identifier read the same.
        /// </summary>
        public const string CleanupEventNotifications = "CleanupEventNotifications";
        public const string CleanupUsedNonces = "CleanupUsedNonces";
        public const string CleanupRemoteSignatureStates = "CleanupRemoteSignatureStates";
        public const string CleanupTimestampRequests = "CleanupTimestampRequests";
        public const string BioSubjectImageQualityCheckJob = "BioSubjectImageQualityCheckJob";
        public const string CleanupBioSessionsJob = "CleanupBioSessionsJob";
        public const string ExpireOverdueBioManualValidations = "ExpireOverdueBioManualValidations";

        /// <summary>
        /// Retired identifiers kept by name; two use a Type.Method form, such as
        /// CleanupEventNotificationsJob.RunAsync, which differs from their current counterparts
        /// above.
        /// </summary>
        public static class Obsolete
        {
            public const string UnnamedCleanupEventNotifications = "CleanupEventNotificationsJob.RunAsync";
            public const string UnnamedCleanupUsedNoncesJob = "CleanupUsedNoncesJob.RunAsync";
            public const string MigrateFaceTecMongoSessionsJob = "MigrateFaceTecMongoSessionsJob";
        }
    }
}
