/*
 * Cleans up a signature process. It deletes the optional transfer-data blob, then the blob stored
 * under the process token. Both deletes use DeleteIfExistsAsync, so blobs that are already missing
 * are skipped without error. It calls the storage directly rather than through BaseJob.RunAsync.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class DeleteSignatureProcessJob : BaseJob, IDeleteSignatureProcessJob
{
    private readonly IBlobStorage<BlobStorageFolders> blobStorage;

    public DeleteSignatureProcessJob(
        ILoggerFactory loggerFactory, 
        IExecutionLocator executionLocator,
        IBlobStorage<BlobStorageFolders> blobStorage
    )
        : base(loggerFactory, executionLocator)
    {
        this.blobStorage = blobStorage;
    }

    public async Task RunAsync(string token, string? transferDataBlobName, IJobCancellationToken ct)
    {
        // A null or empty transfer-data name means there is nothing to delete there, and only the
        // token blob is removed.
        if (!string.IsNullOrEmpty(transferDataBlobName))
        {
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.TransferDatas, transferDataBlobName);
        }

        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.SignatureProcessTokens, token);
    }
}
