/*
 * Fixed logging event ids 8001 to 8004 for blob storage. For example, the resource manager tags
 * failed temp-file deletions with BlobStorageCleanupWarning.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.BlobStorage
{
    public static class BlobStorageEventId
    {
        public static readonly EventId BlobStranded = new EventId(8001, nameof(BlobStranded));
        public static readonly EventId BlobStorageCleanupWarning = new EventId(8002, nameof(BlobStorageCleanupWarning));
        public static readonly EventId BlobStorageCleanupError = new EventId(8003, nameof(BlobStorageCleanupError));
        public static readonly EventId BlobStorageCleanupTaskCrashed = new EventId(8004, nameof(BlobStorageCleanupTaskCrashed));
    }
}
