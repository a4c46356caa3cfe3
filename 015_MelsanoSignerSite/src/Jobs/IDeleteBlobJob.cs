/*
 * Hangfire job contract on the Low queue that deletes either one named blob or a list of blobs
 * from a storage folder.
 */
using Hangfire;
using Melsano.Signer.Site.Classes;

namespace Melsano.Signer.Site.Jobs;

[Queue(HangfireQueues.Low)]
public interface IDeleteBlobJob
{
    Task RunAsync(BlobStorageFolders storageFolder, string blobName, IJobCancellationToken ct);
    Task RunAsync(BlobStorageFolders storageFolder, IEnumerable<string> blobNames, IJobCancellationToken jct);
}
