/*
 * Deletes temporary files and blobs in the background so callers do not wait on the I/O.
 * DeleteTempFile and DeleteBlob put a Resource on an unbounded channel. A single loop, started by
 * Initialize, reads that channel until application stopping is signalled. When a deletion fails,
 * the same Resource is queued again once after the configured delay; a second failure is only
 * logged. Items queued before Initialize stay buffered until the loop starts. Initialize also
 * creates the scope that supplies BlobStorage, and Dispose releases that scope.
 */
using System.Threading.Channels;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

public class ResourceDisposer : IDisposable
{
    public ResourceDisposer(
        IServiceProvider serviceProvider,
        IHostApplicationLifetime appLifetime,
        ILogger<ResourceDisposer> logger,
        IOptions<AppGeneralConfig> appConfig)
    {
        this.serviceProvider = serviceProvider;
        this.appLifetime = appLifetime;
        this.logger = logger;
        this.appConfig = appConfig;
    }

    private readonly IServiceProvider serviceProvider;
    private readonly IHostApplicationLifetime appLifetime;
    private readonly ILogger<ResourceDisposer> logger;
    private readonly IOptions<AppGeneralConfig> appConfig;

    /// <summary>
    /// Null until Initialize runs.
    /// </summary>
    public Task CleanupTask { get; private set; } = null!;

    /// <summary>
    /// The channel is unbounded, so TryWrite fails only once the writer has been completed.
    /// </summary>
    private readonly Channel<Resource> deletionQueue = Channel.CreateUnbounded<Resource>();
    private IServiceScope? serviceScope;
    private BlobStorage? blobStorage;

    public void Initialize()
    {
        // The scope lives as long as this object so the resolved BlobStorage stays usable for the
        // whole loop. It is released in Dispose.
        serviceScope = serviceProvider.CreateScope();
        blobStorage = serviceScope.ServiceProvider.GetRequiredService<BlobStorage>();

        // The ApplicationStopping token ends ReadAllAsync with OperationCanceledException, which
        // stops the loop.
        CleanupTask = Task.Run(() => cleanupLoopAsync(appLifetime.ApplicationStopping));
    }

    private async Task cleanupLoopAsync(CancellationToken ct)
    {
        logger.LogInformation(EventIds.ResourceCleanupStarted, "Resource cleanup monitoring started");
        try
        {
            // Resources are deleted one at a time, in the order they were dequeued.
            await foreach (var resource in deletionQueue.Reader.ReadAllAsync(ct))
            {
                logger.LogDebug($"Removing {resource}");

                try
                {
                    // deleteAsync logs the failure itself and rethrows, so the catch below only
                    // decides whether to retry.
                    await deleteAsync(resource);
                }
                catch
                {
                    // Allows at most one retry: the flag is cleared before the resource is
                    // requeued, so a second failure drops it.
                    if (resource.IsFirstAttempt)
                    {
                        logger.LogDebug($"Scheduling new attempt to remove {resource} in {appConfig.Value.ResourceCleanupRetryDelay}");
                        resource.IsFirstAttempt = false;
                        // Fire-and-forget, so the delay does not hold up other deletions. If
                        // shutdown cancels the delay, the resource is not requeued.
                        _ = Task.Run(async () =>
                        {
                            await Task.Delay(appConfig.Value.ResourceCleanupRetryDelay, ct);
                            await deletionQueue.Writer.WriteAsync(resource); // will throw if completed, which is fine (deletions are best-effort anyway)
                        });
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal end of the loop at shutdown.
            logger.LogInformation(EventIds.ResourceCleanupStopped, "Resource cleanup monitoring stopped");
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop, and resources queued afterwards are no longer
            // processed.
            logger.LogCritical(EventIds.ResourceCleanupCrashed, ex, "Resource cleanup monitoring loop crashed!");
        }
    }

    private async ValueTask deleteAsync(Resource resource)
    {
        if (resource.Type == ResourceTypes.TempFile)
        {
            try
            {
                // A file that is already gone counts as deleted and is not retried.
                if (File.Exists(resource.FilePath))
                {
                    File.Delete(resource.FilePath);
                }
            }
            catch (Exception ex)
            {
                // The event id differs between the first attempt and the retry, so the two can be
                // told apart in logs.
                logger.LogWarning(resource.IsFirstAttempt ? EventIds.TempFileRemovalFailed : EventIds.TempFileRemovalFailedOnRetryAttempt,
                    ex, "Error removing temporary file {FilePath} during cleanup", resource.FilePath);
                throw;
            }
        }
        else if (resource.Type == ResourceTypes.Blob)
        {
            try
            {
                // CreateBlob always sets BlobFolder and BlobName, so the null-forgiving accesses
                // hold for Blob resources.
                await blobStorage!.DeleteIfExistsAsync(resource.BlobFolder!.Value, resource.BlobName!);
            }
            catch (Exception ex)
            {
                logger.LogWarning(resource.IsFirstAttempt ? EventIds.BlobRemovalFailed : EventIds.BlobRemovalFailedOnRetryAttempt,
                    ex, "Error removing blob on folder {BlobFolder} with name {BlobName} during cleanup", resource.BlobFolder!.Value, resource.BlobName!);
                throw;
            }
        }
        else
        {
            // Neither factory produces another type. If one did, it would be treated like any
            // failed deletion and retried once.
            throw new NotSupportedException($"Unsupported resource type {resource.Type}");
        }
    }

    public void DeleteTempFile(TempFileReference tempFile)
    {
        enqueueDeletion(Resource.CreateTempFile(tempFile.Path));
    }

    public void DeleteBlob(BlobStorageFolders folder, string name)
    {
        enqueueDeletion(Resource.CreateBlob(folder, name));
    }

    private void enqueueDeletion(Resource resource)
    {
        if (!deletionQueue.Writer.TryWrite(resource))
        {
            Task.Run(() => deletionQueue.Writer.WriteAsync(resource)).GetAwaiter().GetResult();
        }
    }

    public void Dispose()
    {
        serviceScope?.Dispose();
    }

    /// <summary>
    /// The same instance is requeued on retry, so IsFirstAttempt carries over between attempts.
    /// </summary>
    private class Resource
    {
        public static Resource CreateTempFile(string path)
        {
            return new Resource
            {
                Type = ResourceTypes.TempFile,
                FilePath = path,
            };
        }

        public static Resource CreateBlob(BlobStorageFolders folder, string name)
        {
            return new Resource
            {
                Type = ResourceTypes.Blob,
                BlobFolder = folder,
                BlobName = name,
            };
        }

        public ResourceTypes Type { get; private set; }
        public string? FilePath { get; private set; }
        public BlobStorageFolders? BlobFolder { get; private set; }
        public string? BlobName { get; private set; }

        public override string ToString()
        {
            return Type switch
            {
                ResourceTypes.TempFile => $"temp file {FilePath}",
                ResourceTypes.Blob => $"blob on folder {BlobFolder} with name '{BlobName}'",
                _ => base.ToString()!
            };
        }

        /// <summary>
        /// Cleared in the retry path before the resource is queued again.
        /// </summary>
        public bool IsFirstAttempt { get; set; } = true;
    }

    private enum ResourceTypes
    {
        TempFile,
        Blob,
    }
}
