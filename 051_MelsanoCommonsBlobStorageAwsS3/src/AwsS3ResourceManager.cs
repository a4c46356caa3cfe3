/*
 * Deletes local files in batches after a delay. Callers schedule a path with a due time, and the
 * first call starts a single background loop bound to the application's stopping token. Every 60
 * seconds the loop drains the concurrent bag: files already due are deleted, and the rest are held
 * in a queue and deleted on the following pass. When the application stops, one final pass deletes
 * every pending file and the loop ends. Deletion errors are logged, never thrown to callers.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Melsano.Commons.BlobStorage.AwsS3
{
    /// <summary>
    /// Periodically removes files that have been scheduled for deletion a while ago.
    /// </summary>
    /// 
    /// This class is useful in cases where it is more efficient to clean up resources in bulk every once in a while 
    /// (so objects may stay in memory a bit longer than they'd normally persist otherwise).
    internal class AwsS3ResourceManager
    {
        /// <summary>
        /// A file is only deleted during a pass, so a 5-second request made at t=0 is actually
        /// deleted at the first pass, around 60 seconds.
        /// </summary>
        private static readonly TimeSpan CleanupInterval = TimeSpan.FromSeconds(60);
        private static readonly TimeSpan DefaultFileDeletionDelay = TimeSpan.FromSeconds(5);

        private readonly IApplicationLifetime appLifetime;
        private readonly ILogger<AwsS3ResourceManager> logger;
        private readonly object initMutex = new object();

        /// <summary>
        /// Any thread may add to the bag, but only the single cleanup loop reads the bag and the
        /// queue.
        /// </summary>
        private readonly ConcurrentBag<FileDeletionRequest> deletionRequests = new ConcurrentBag<FileDeletionRequest>();
        private readonly Queue<FileDeletionRequest> delayedDeletions = new Queue<FileDeletionRequest>();
        private Task cleanupTask;

        public AwsS3ResourceManager(
            IApplicationLifetime appLifetime, ILogger<AwsS3ResourceManager> logger)
        {
            this.appLifetime = appLifetime;
            this.logger = logger;
        }

        public void ScheduleFileDeletion(string path, TimeSpan? deleteIn = default)
        {
            // The cleanup loop is started lazily on the first request, not in the constructor.
            ensureInitialized();
            // The due time is fixed now as an absolute time, and a null delay means 5 seconds.
            deletionRequests.Add(new FileDeletionRequest(path, DateTimeOffset.Now + (deleteIn ?? DefaultFileDeletionDelay)));
            logger.LogDebug($"Scheduled deletion of file: {path}");
        }

        private void ensureInitialized()
        {
            // The first check skips the lock once the loop is running, and the second stops two
            // racing callers from starting two loops.
            if (cleanupTask != null) return;
            lock (initMutex)
            {
                if (cleanupTask != null) return;
                cleanupTask = Task.Run(() => cleanupLoopAsync(appLifetime.ApplicationStopping));
            }
        }


        private async Task cleanupLoopAsync(CancellationToken ct)
        {
            logger.LogDebug("AWS S3 resource manager cleanup task started");

            try
            {
                for(;;)
                {
                    // A cancelled delay is swallowed so that one last pass runs with the token
                    // cancelled, deleting everything pending, before the throw below ends the
                    // loop.
                    try { await Task.Delay(CleanupInterval, ct); }
                    catch (OperationCanceledException) { }

                    try { await cleanupAsync(ct); }
                    catch (Exception ex) when (!(ex is OperationCanceledException))
                    {
                        logger.LogError(
                            BlobStorageEventId.BlobStorageCleanupError, ex,
                            "An exception has occurred while cleaning up AWS S3 resources");
                    }

                    ct.ThrowIfCancellationRequested();
                }
            }
            catch(OperationCanceledException)
            {
                logger.LogDebug("AWS S3 resource manager cleanup task stopped");
            }
            catch (Exception ex)
            {
                logger.LogError(
                	BlobStorageEventId.BlobStorageCleanupTaskCrashed, ex,
                	"AWS S3 resource manager cleanup loop crashed!");
            }
        }

        private Task cleanupAsync(CancellationToken ct)
        {
            // Requests deferred on an earlier pass are deleted without rechecking their schedule,
            // e.g. a 90-second request made at t=0 is deferred at 60s and deleted at 120s.
            while (delayedDeletions.Any()) 
            {
                var request = delayedDeletions.Dequeue();
                tryDeleteIfExists(request.Path);
            }

            while (true)
            {
                if (!deletionRequests.TryTake(out var request)) break;
                // Once the token is cancelled, every remaining request counts as due.
                if (DateTimeOffset.Now >= request.Schedule || ct.IsCancellationRequested)
                {
                    tryDeleteIfExists(request.Path);
                }
                else
                {
                    delayedDeletions.Enqueue(request);
                }
            }

            // All work here is synchronous, and a completed task fits the awaited signature.
            return Task.CompletedTask;
        }

        private void tryDeleteIfExists(string path)
        {
            // A failure on one path is logged as a warning so the rest of the batch still gets
            // processed.
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    logger.LogDebug($"File deleted: {path}");
                }
                else
                {
                    logger.LogDebug($"File not found: {path}");
                }
            }
            catch(Exception ex)
            {
                logger.LogWarning(
                    BlobStorageEventId.BlobStorageCleanupWarning, 
                    ex, $"Could not delete temp file {path}");
            }
        }

        private class FileDeletionRequest
        {
            public string Path { get; }
            public DateTimeOffset Schedule { get; }

            public FileDeletionRequest(string path, DateTimeOffset schedule)
            {
                Path = path;
                Schedule = schedule;
            }
        }
    }
}
