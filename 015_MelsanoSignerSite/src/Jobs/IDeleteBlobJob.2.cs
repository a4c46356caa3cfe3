/*
 * Blob deletion on the low queue within a storage folder, with one overload taking a single blob
 * name and another taking a sequence of names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("low")]
    public interface IDeleteBlobJob
    {
        Task RunAsync(BlobStorageFolders storageFolder, string blobName, IJobCancellationToken ct);

        Task RunAsync(BlobStorageFolders storageFolder, IEnumerable<string> blobNames, IJobCancellationToken jct);
    }
}
