/*
 * Hangfire job that deletes one blob, or a sequence of blobs, from a given storage folder. Each
 * public overload passes a label and a lambda to BaseJob.RunAsync, which invokes the matching
 * private overload.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class DeleteBlobJob : BaseJob, IDeleteBlobJob
{
    private readonly IBlobStorage<BlobStorageFolders> blobStorage;

    public DeleteBlobJob(
        ILoggerFactory loggerFactory, 
        IExecutionLocator executionLocator,
        IBlobStorage<BlobStorageFolders> blobStorage
    )
        : base(loggerFactory, executionLocator)
    {
        this.blobStorage = blobStorage;
    }

    public async Task RunAsync(BlobStorageFolders storageFolder, string blobName, IJobCancellationToken jct)
    {
        // The label combines the folder and the blob name.
        await base.RunAsync($"{storageFolder}/{blobName}", jct, ct => runAsync(storageFolder, blobName, ct), true);
    }

    public async Task RunAsync(BlobStorageFolders storageFolder, IEnumerable<string> blobNames, IJobCancellationToken jct)
    {
        await base.RunAsync($"{storageFolder}/{blobNames}", jct, ct => runAsync(storageFolder, blobNames, ct), true);
    }

    private async Task runAsync(BlobStorageFolders storageFolder, string blobName, CancellationToken ct)
    {
        // DeleteIfExistsAsync lets a job for a blob that is already gone finish without error.
        await blobStorage.DeleteIfExistsAsync(storageFolder, blobName);
    }

    private async Task runAsync(BlobStorageFolders storageFolder, IEnumerable<string> blobNames, CancellationToken ct)
    {
        // Deletes run one at a time in enumeration order. If one throws, the remaining names are
        // not attempted in this run.
        foreach(var b in blobNames)
        {
            await blobStorage.DeleteIfExistsAsync(storageFolder, b);    
        }
    }
}
