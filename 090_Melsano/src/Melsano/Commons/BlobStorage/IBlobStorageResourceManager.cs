using System;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Deletes later what providers could not delete at once (e.g. temporary buffer files still locked).
    /// </summary>
    public interface IBlobStorageResourceManager
    {
        void ScheduleFileDeletion(string path, TimeSpan? deleteIn = default);
    }
}
