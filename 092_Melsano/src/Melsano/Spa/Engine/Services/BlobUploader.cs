/*
 * Wraps a blob storage for uploads and always targets the uploads folder. A segmented upload
 * starts under a fresh GUID name, takes numbered segments and is then completed, after which the
 * stored blob's id is read back from the upload info. The leading bytes of a stored blob can be
 * read for content judging. A rejected upload's blob can be deleted, and a failed delete is logged
 * rather than thrown.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Microsoft.Extensions.Logging;

namespace Melsano.Spa.Engine.Services;

internal sealed class BlobUploader<TBlobStorageFolders>
{
    private readonly IBlobStorage<TBlobStorageFolders> blobStorage;

    private readonly ILogger logger;

    /// <summary>
    /// Recomputed on each access by casting the common Uploads member into TBlobStorageFolders.
    /// </summary>
    private static TBlobStorageFolders uploadsFolder =>
        EnumConversion
        .Cast<TBlobStorageFolders>((CommonBlobStorageFolders.Uploads));

    internal int SegmentLength => blobStorage.SegmentLength;

    public BlobUploader(IBlobStorage<TBlobStorageFolders> blobStorage, ILogger logger)
    {
        this.blobStorage = blobStorage;
        this.logger = logger;
    }

    internal Task<string> StartSegmentedUploadAsync()
    {
        return blobStorage.StartSegmentedUploadAsync(uploadsFolder, Guid.NewGuid().ToString());
    }

    internal Task<Stream> OpenWriteAsync(Guid uploadId)
    {
        return blobStorage.OpenWriteAsync(uploadsFolder, uploadId);
    }

    internal async Task UploadSegmentAsync(string segmentedUploadTicket, int segmentNumber, LengthCappedStream segment)
    {
        try
        {
            // If the segment stream recorded a refusal, that refusal is rethrown with its original
            // stack instead of whatever the storage raised; otherwise the storage exception
            // propagates unchanged.
            await blobStorage
                .UploadSegmentAsync(segmentedUploadTicket, segmentNumber, segment);
        }
        catch (Exception) when (segment.Refusal is Exception ex)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }

    internal async Task<Guid> CompleteSegmentedUploadAsync(string segmentedUploadTicket, int segmentCount)
    {
        await blobStorage.CompleteSegmentedUploadAsync(segmentedUploadTicket, segmentCount);
        // The second item of the upload info holds the blob id as text; new Guid throws if that
        // text is not GUID-formatted.
        var info = await blobStorage.GetSegmentedUploadInfoAsync(segmentedUploadTicket);
        string item = info.Item2;
        return new Guid(item);
    }

    internal async Task<ReadOnlyMemory<byte>> ReadHeadAsync(Guid uploadId, int requestedLength, CancellationToken cancellationToken)
    {
        // Caps the read at 8192 bytes, so a request of 512 reads up to 512 and one of 20000 reads
        // up to 8192; zero or negative returns empty without opening the blob.
        int headLength = Math.Min(requestedLength, 8192);
        if (headLength <= 0)
        {
            return ReadOnlyMemory<byte>.Empty;
        }

        byte[] buffer = new byte[headLength];
        Stream stored = await blobStorage.OpenReadAsync(uploadsFolder, uploadId);
        try
        {
            byte[] array = buffer;
            // Does not throw on a short blob, so the returned memory may be shorter than
            // headLength.
            int num = await stored.ReadAtLeastAsync(buffer, headLength, false, cancellationToken);
            return new ReadOnlyMemory<byte>(array, 0, num);
        }
        finally
        {
            stored?.Dispose();
        }
    }

    internal async Task DeleteStrandedAsync(Guid? blobId)
    {
        if (blobId.HasValue)
        {
            try
            {
                await blobStorage.DeleteIfExistsAsync(uploadsFolder, blobId.Value);
            }
            catch (Exception ex)
            {
                logger
                    .LogError(EventIds.BlobStranded, ex, "Could not delete the blob left behind by a rejected upload: {BlobId}",
                        new object?[1] { blobId });
            }
        }
    }
}
