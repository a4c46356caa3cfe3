/*
 * Provides a local file path for an order's video conference recording. On first use it downloads
 * the recording from blob storage into a temporary file, then serves the cached path until the
 * entry expires. Lookups are serialized by one static semaphore, and a cache eviction callback
 * disposes the temporary file reference.
 */
using Melsano.Spa.Engine.Services;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services
{
    public class VideoconferenceRecordingRepository
    {
        private readonly ILogger<VideoconferenceRecordingRepository> logger;

        private readonly IOptions<VideoconferenceCacheConfig> videoconferenceCacheConfig;

        private readonly IMemoryCache memoryCache;
        
        private readonly ExternalBlobStorage externalBlobStorage;

        private readonly BlobStorage blobStorage;

        private readonly ITempFileProvider tempFileProvider;

        /// <summary>
        /// The semaphore is static, so all instances share one lock. Cache lookups and downloads
        /// therefore run one at a time per process, and two concurrent requests for the same
        /// recording produce a single download.
        /// </summary>
        private static readonly SemaphoreSlim cacheLock = new SemaphoreSlim(1, 1);

        public VideoconferenceRecordingRepository(
            ILogger<VideoconferenceRecordingRepository> logger, 
            IOptions<VideoconferenceCacheConfig> videoconferenceCacheConfig, 
            IMemoryCache memoryCache, 
            ExternalBlobStorage externalBlobStorage, 
            BlobStorage blobStorage, 
            ITempFileProvider tempFileProvider)
        {
            this.logger = logger;
            this.videoconferenceCacheConfig = videoconferenceCacheConfig;
            this.memoryCache = memoryCache;
            this.externalBlobStorage = externalBlobStorage;
            this.blobStorage = blobStorage;
            this.tempFileProvider = tempFileProvider;
        }

        public async Task<string> GetOrCreateAsync(Order order)
        {
            // The checks run before the lock is taken, so invalid orders fail without waiting.
            if (order.ActiveVideoConference is null)
            {
                throw new ApiException(ErrorCodes.VideoConferenceNotFound, $"The order {order.Id} has no active video conference");
            }

            if (!order.ActiveVideoConference.HasRecording())
            {
                throw new ApiException(ErrorCodes.VideoConferenceRecordingNotFound, $"The order {order.Id} doesn't have a video conference recording");
            }

            TempFileReference? result;
            await cacheLock.WaitAsync();
            try
            {
            // The cache key is the class name plus the recording id, for example
            // "VideoconferenceRecordingRepository:{recordingId}". Orders whose recordings share an
            // id share one local copy.
            result = await memoryCache.GetOrCreateAsync($"{nameof(VideoconferenceRecordingRepository)}:{order.ActiveVideoConference.GetRecordingId()}", async entry =>
            {
                // The sliding expiration keeps a copy alive while it is being used, and the entry
                // is evicted once the configured idle time passes.
                entry.SlidingExpiration = videoconferenceCacheConfig.Value.CacheRecordSlidingExpiration;
                // Eviction is the point where the temporary file reference is disposed. Failures
                // are logged, not thrown, because this callback runs outside the request.
                entry.RegisterPostEvictionCallback((key, value, _, _) =>
                {
                    if (value is TempFileReference tempFileReference)
                    {
                        try
                        {
                            tempFileReference.Dispose();
                        }
                        catch (Exception e)
                        {
                            logger.LogWarning(e, "Failed to dispose TempFileReference for {Id}", key);
                        }
                    }
                });

                return await createLocalCopyAsync(order);
            });
            }
            finally
            {
                cacheLock.Release();
            }

            return result!.Path;
        }

        private async Task<TempFileReference> createLocalCopyAsync(Order order)
        {
            bool isEncrypted;
            // The encrypted storage id is checked first, so it wins when both ids are set.
            if (order.ActiveVideoConference!.EncryptedRecordingStorageId != null)
            {
                isEncrypted = true;
            }
            else if (order.ActiveVideoConference!.RecordingStorageId != null)
            {
                isEncrypted = false;
            }
            else
            {
                throw new ApiException(ErrorCodes.VideoConferenceRecordingNotFound, $"The order {order.Id} doesn't have a video conference recording");
            }
            var tf = tempFileProvider.Create();
            Stream source;
            if (isEncrypted)
            {
                // Encrypted recordings are read from externalBlobStorage and plain ones from
                // blobStorage, both from the VideoConferenceRecordings folder.
                source = await externalBlobStorage.OpenReadAsync(BlobStorageFolders.VideoConferenceRecordings, order.ActiveVideoConference.EncryptedRecordingStorageId!.Value);
            }
            else
            {
                source = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferenceRecordings, order.ActiveVideoConference.RecordingStorageId!.Value);
            }
            using (source)
            {
                await source.CopyToAsync(tf.Stream);
            }

            // Disposing the stream completes the written copy. The returned reference stays alive
            // and is disposed by the eviction callback.
            tf.Stream.Dispose();

            return tf;
        }
    }
}
