/*
 * Hangfire background job that asks the blob storage manager to clean up all storage services. The
 * work runs through the shared base job runner, with the flag set not to throw on error.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Jobs;

public class CleanupBlobStoragesJob : BaseJob, ICleanupBlobStoragesJob
{
    private readonly IBlobStorageManager blobStorageManager;

    public CleanupBlobStoragesJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        IBlobStorageManager blobStorageManager)
        : base(loggerFactory, executionLocator)
    {
        this.blobStorageManager = blobStorageManager;
    }

    /// <summary>
    /// Hangfire takes a distributed lock on this method with a one-second timeout, so an
    /// overlapping run fails to start instead of running alongside.
    /// </summary>
    [DisableConcurrentExecution(1)]
    public Task RunAsync(IJobCancellationToken jct)
    {
        return RunAsync(null, jct, (ct) => runAsync(ct), throwOnError: false);
    }

    private Task runAsync(CancellationToken ct)
    {
		return blobStorageManager.CleanupAllServicesAsync(ct);
    }
}
