/*
 * Hangfire entry points that update user access for documents, folders and subscriptions by
 * handing the work to UpdateUserAccessService inside BaseJob's RunAsync wrapper. The batch entry
 * reads its document ids from stored JSON arguments and deletes them afterwards. The single
 * subscription-user entry can be serialized by a Hangfire distributed lock and reschedules itself
 * when the lock is busy.
 */
using System.Linq.Expressions;
using Hangfire;
using Hangfire.Storage;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs;

public class UpdateUsersAccessJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, UpdateUserAccessService accessUpdateService,
    ILogger<UpdateUsersAccessJob> logger,
    IOptions<AppGeneralConfig> generalConfig, IJobScheduler jobScheduler,
    JsonService jsonService) : BaseJob(loggerFactory, executionLocator), IUpdateUsersAccessJob
{

    public async Task RunUpdateDocumentUsers(IEnumerable<Guid> documentIds, IJobCancellationToken jct)
    {
        await RunAsync("", jct, ct => accessUpdateService.UpdateDocumentUsersAsync(documentIds), true);
    }

    public async Task RunUpdateDocumentUsersBatch(string argsBlobStorageId, IJobCancellationToken jct)
    {
        await RunAsync("ArgsBlobStorageId:" + argsBlobStorageId, jct, ct => runUpdateDocumentUsersBatchAsync(argsBlobStorageId), true);
    }

    public async Task RunUpdateFolderAccesses(Guid FolderId, IJobCancellationToken jct)
    {
        // Differs from RunUpdateFolderAccessesAndDocuments only in passing false as the second
        // argument.
        await RunAsync($"FolderId:{FolderId}", jct, ct => accessUpdateService.UpdateFolderAccessesAsync(FolderId, false), true);
    }

    public async Task RunUpdateFolderAccessesAndDocuments(Guid FolderId, IJobCancellationToken jct)
    {
        await RunAsync($"FolderId:{FolderId}", jct, ct => accessUpdateService.UpdateFolderAccessesAsync(FolderId, true), true);
    }

    public async Task RunUpdateSubscriptionAccesses(Guid SubscriptionId, IJobCancellationToken jct)
    {
        await RunAsync($"SubscriptionId:{SubscriptionId}", jct, ct => accessUpdateService.UpdateSubscriptionAccessesAsync(SubscriptionId), true);
    }

    public async Task RunUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken jct)
    {
        // A delay setting of zero or less turns locking off, and the update runs at once without
        // the lock.
        if (generalConfig.Value.UpdateSubscriptionAccessTimeoutDelayInSeconds > 0)
        {
            var lockTimeOut = TimeSpan.FromSeconds(1);

            try
            {
                // The lock name is a constant, not built from the ids, so every subscription-user
                // update shares one lock; waiting more than one second for it throws
                // DistributedLockTimeoutException.
                using (JobStorage.Current.GetConnection().AcquireDistributedLock("lock:job:RunUpdateSubscriptionAccess-sub-user", lockTimeOut))
                {
                    await runUpdateSubscriptionAccess(subscriptionId, userId, jct);
                }

                // Returning here keeps a successful locked run from falling through to the
                // unlocked run below.
                return;
            }
            catch (DistributedLockTimeoutException)
            {
                var delay = TimeSpan.FromSeconds(generalConfig.Value.UpdateSubscriptionAccessTimeoutDelayInSeconds);
                logger.LogInformation($"Rescheduling job for sub {subscriptionId} user {userId} with delay of {delay}");
                // Instead of failing, the same job is scheduled again after the configured delay,
                // e.g. 30 seconds later for a setting of 30, and this run ends normally.
                jobScheduler.Schedule<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscriptionId, userId, JobCancellationToken.Null), delay);
                return;
            }
        }

        await runUpdateSubscriptionAccess(subscriptionId, userId, jct);
    }

    private Task runUpdateSubscriptionAccess(Guid subscriptionId, Guid userId, IJobCancellationToken jct)
    {
        // Unlike the other entries, this one forwards the job's cancellation token to the service.
        return RunAsync($"SubscriptionId:{subscriptionId} userId: {userId}", jct,
            ct => accessUpdateService.UpdateSubscriptionAccessAsync(subscriptionId, userId, ct), true);
    }

    private async Task runUpdateDocumentUsersBatchAsync(string argsBlobStorageId)
    {
        var args = await jsonService.GetMultipleDocumentsJobArgumentsAsync(argsBlobStorageId);
        await accessUpdateService.UpdateDocumentUsersAsync(args.DocumentIds);
        // The stored arguments are deleted only after the update succeeds; if it throws, they stay
        // in storage.
        await jsonService.DeleteMultipleDocumentsJobArgumentsAsync(argsBlobStorageId);
    }

}
