/*
 * Deletes temporary files after a delay, without blocking the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.BlobStorage
{
    class BlobStorageResourceManager : IBlobStorageResourceManager
    {
        /// <summary>
        /// Used when no delay is passed; null deleteIn means five seconds.
        /// </summary>
        private static readonly TimeSpan DefaultFileDeletionDelay = TimeSpan.FromSeconds(5);
        private readonly ILogger<BlobStorageResourceManager> logger;

        public BlobStorageResourceManager(ILogger<BlobStorageResourceManager> logger)
        {
            this.logger = logger;
        }

        public void ScheduleFileDeletion(string path, TimeSpan? deleteIn = default)
        {
            logger.LogDebug($"Scheduled deletion of file: {path}");
            // Fire-and-forget: the task is discarded and never awaited. The continuation runs on
            // the thread pool once the delay ends.
            _ = Task.Delay(deleteIn ?? DefaultFileDeletionDelay).ContinueWith(_ =>
            {
                try
                {
                    // A file already gone is skipped quietly.
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch (Exception ex)
                {
                    // Failures only log a warning; the file stays.
                    logger.LogWarning(BlobStorageEventId.BlobStorageCleanupWarning, ex, $"Could not delete temp file {path}");
                }
            }, TaskScheduler.Default);
        }
    }
}
