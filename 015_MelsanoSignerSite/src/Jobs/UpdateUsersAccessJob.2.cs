/*
 * Hangfire job entry points that each run one access-update operation of UpdateUserAccessService
 * through the base job runner, labelled with the ids involved. Batch document updates read their
 * document ids from stored JSON arguments and delete those arguments after the update finishes.
 * The single subscription-user update can be serialized through a Hangfire distributed lock when a
 * reschedule delay is configured: if the lock cannot be taken within one second, the job is
 * scheduled again after that delay instead of waiting.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
    public class UpdateUsersAccessJob : BaseJob, IUpdateUsersAccessJob
    {
        private readonly UpdateUserAccessService accessUpdateService;
        private readonly ILogger<UpdateUsersAccessJob> logger;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly IJobScheduler jobScheduler;
        private readonly JsonService jsonService;

        public UpdateUsersAccessJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            UpdateUserAccessService accessUpdateService,
            ILogger<UpdateUsersAccessJob> logger,
            IOptions<AppGeneralConfig> generalConfig,
            IJobScheduler jobScheduler,
            JsonService jsonService)
            : base(loggerFactory, executionLocator)
        {
            this.accessUpdateService = accessUpdateService;
            this.logger = logger;
            this.generalConfig = generalConfig;
            this.jobScheduler = jobScheduler;
            this.jsonService = jsonService;
        }

        public async Task RunUpdateDocumentUsers(IEnumerable<Guid> documentIds, IJobCancellationToken jct)
        {
            // Runs with an empty label; the document ids go straight to the service, and the
            // cancellation token is not passed on.
            await base.RunAsync("", jct, ct => accessUpdateService.UpdateDocumentUsersAsync(documentIds));
        }

        public async Task RunUpdateDocumentUsersBatch(string argsBlobStorageId, IJobCancellationToken jct)
        {
            // Only the storage id travels through the job; the list of document ids is loaded from
            // storage when the job runs.
            await base.RunAsync($"ArgsBlobStorageId:{argsBlobStorageId}", jct, ct => runUpdateDocumentUsersBatchAsync(argsBlobStorageId));
        }

        public async Task RunUpdateFolderAccesses(Guid FolderId, IJobCancellationToken jct)
        {
            await base.RunAsync($"FolderId:{FolderId}",
                jct,
                ct => accessUpdateService.UpdateFolderAccessesAsync(FolderId, false));
        }

        public async Task RunUpdateFolderAccessesAndDocuments(Guid FolderId, IJobCancellationToken jct)
        {
            // Same as RunUpdateFolderAccesses except that true is passed as the second argument of
            // UpdateFolderAccessesAsync.
            await base.RunAsync($"FolderId:{FolderId}",
                jct,
                ct => accessUpdateService.UpdateFolderAccessesAsync(FolderId, true));
        }

        public async Task RunUpdateSubscriptionAccesses(Guid SubscriptionId, IJobCancellationToken jct)
        {
            await base.RunAsync($"SubscriptionId:{SubscriptionId}",
                jct,
                ct => accessUpdateService.UpdateSubscriptionAccessesAsync(SubscriptionId));
        }

        public async Task RunUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken jct)
        {
            int delay = generalConfig.Value.UpdateSubscriptionAccessTimeoutDelayInSeconds;
            // A delay of zero or less turns off locking and rescheduling, and the update runs
            // directly below.
            if (delay > 0)
            {
                try
                {
                    // The lock name is a constant, so all subscription and user pairs share one
                    // lock and only one such update holds it at a time; the one-second timeout
                    // makes a busy lock fail fast instead of blocking the worker.
                    using (JobStorage.Current.GetConnection().AcquireDistributedLock("lock:job:RunUpdateSubscriptionAccess-sub-user", TimeSpan.FromSeconds(1)))
                    {
                        await runUpdateSubscriptionAccess(subscriptionId, userId, jct);
                        // Returning inside the using block releases the lock once the update
                        // completes.
                        return;
                    }
                }
                catch (Hangfire.Storage.DistributedLockTimeoutException)
                {
                    TimeSpan delayTimeSpan = TimeSpan.FromSeconds(generalConfig.Value.UpdateSubscriptionAccessTimeoutDelayInSeconds);
                    logger.LogInformation($"Rescheduling job for sub {subscriptionId} user {userId} with delay of {delayTimeSpan}");
                    // The rescheduled call passes JobCancellationToken.Null because Hangfire
                    // supplies the real token at execution; when it runs it goes through the same
                    // lock attempt, so it may be rescheduled again.
                    jobScheduler.Schedule<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, userId, JobCancellationToken.Null), delayTimeSpan);
                    return;
                }
            }

            await runUpdateSubscriptionAccess(subscriptionId, userId, jct);
        }

        private Task runUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken jct)
        {
            // Unlike the other entry points, this one passes the runner's CancellationToken
            // through to the service.
            return base.RunAsync($"SubscriptionId:{subscriptionId} userId: {userId}",
                jct,
                ct => accessUpdateService.UpdateSubscriptionAccessAsync(subscriptionId, userId, ct));
        }

        private async Task runUpdateDocumentUsersBatchAsync(string argsBlobStorageId)
        {
            MultipleDocumentsJobArguments args = await jsonService.GetMultipleDocumentsJobArgumentsAsync(argsBlobStorageId);
            await accessUpdateService.UpdateDocumentUsersAsync(args.DocumentIds);

            // Deletion comes after the update, so if the update throws, the stored arguments
            // remain in storage.
            await jsonService.DeleteMultipleDocumentsJobArgumentsAsync(argsBlobStorageId);
        }
    }
}
