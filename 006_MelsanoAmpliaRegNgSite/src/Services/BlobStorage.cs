/*
 * Implements IBlobStorage for the app's folder enum by passing each call unchanged to an injected
 * provider. Reads, writes, copies, moves, deletes, listings, digest computation and segmented
 * uploads all go straight to the provider, with its results returned as they are. It adds string
 * helpers that encode and decode text with Constants.DefaultBlobEncoding. Guid overloads use the
 * Guid's default string form as the blob name.
 */
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Commons.BlobStorage;

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services;

public class BlobStorage : IBlobStorage<BlobStorageFolders>
{
    private readonly IBlobStorage<BlobStorageFolders> provider;

    /// <summary>
    /// Name and SegmentLength are read from the provider on every access, never cached.
    /// </summary>
    public string Name => provider.Name; 

    public int SegmentLength => provider.SegmentLength; 

    public BlobStorage(IBlobStorage<BlobStorageFolders> provider)
    {
        this.provider = provider;
    }

    /// <summary>
    /// Returning the provider's Task without async and await adds no state machine. An exception
    /// the provider throws before returning a Task reaches the caller at the call itself rather
    /// than inside the Task.
    /// </summary>
    public Task<BlobInfo> GetBlobInfoAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.GetBlobInfoAsync(folder, blobName);
    }

    public Task<Stream> OpenReadAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.OpenReadAsync(folder, blobName);
    }

    public Task<Stream> OpenReadIfExistsAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.OpenReadIfExistsAsync(folder, blobName);
    }

    public Task<Stream> OpenWriteAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.OpenWriteAsync(folder, blobName);
    }

    public Task CopyAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
    {
        return provider.CopyAsync(sourceFolder, sourceName, destFolder, destName);
    }

    public Task MoveAsync(BlobStorageFolders sourceFolder, string sourceName, BlobStorageFolders destFolder, string destName)
    {
        return provider.MoveAsync(sourceFolder, sourceName, destFolder, destName);
    }

    public Task DeleteAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.DeleteAsync(folder, blobName);
    }

    public Task DeleteIfExistsAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.DeleteIfExistsAsync(folder, blobName);
    }

    public Task<byte[]> GetAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.GetAsync(folder, blobName);
    }

    public Task<byte[]> GetIfExistsAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.GetIfExistsAsync(folder, blobName);
    }

    public Task PutAsync(BlobStorageFolders folder, string blobName, Stream stream)
    {
        return provider.PutAsync(folder, blobName, stream);
    }

    public Task PutAsync(BlobStorageFolders folder, string blobName, byte[] content)
    {
        return provider.PutAsync(folder, blobName, content);
    }

    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream)
    {
        return provider.PutAndComputeDigestAsync(folder, blobName, stream);
    }

    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content)
    {
        return provider.PutAndComputeDigestAsync(folder, blobName, content);
    }

    public Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo)
    {
        return provider.GetBlobInfoAsync(blobBasicInfo);
    }

    public Task<List<BlobBasicInfo>> ListFolderAsync(BlobStorageFolders folder)
    {
        return provider.ListFolderAsync(folder);
    }

    public Task<bool> ExistsAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.ExistsAsync(folder, blobName);
    }

    /// <summary>
    /// Overloads with a HashAlgorithmName choose the digest algorithm; the others leave that choice
    /// to the provider.
    /// </summary>
    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm)
    {
        return provider.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
    }

    public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm)
    {
        return provider.PutAndComputeDigestAsync(folder, blobName, content, digestAlgorithm);
    }

    /// <summary>
    /// The ticket string returned here identifies the upload in UploadSegmentAsync and in both
    /// completion calls; segment sizes and numbering follow the provider's rules.
    /// </summary>
    public Task<string> StartSegmentedUploadAsync(BlobStorageFolders folder, string blobName)
    {
        return provider.StartSegmentedUploadAsync(folder, blobName);
    }

    public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
    {
        return provider.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);
    }

    public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
    {
        return provider.CompleteSegmentedUploadAsync(ticket, segmentCount);
    }

    public Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
    {
        return provider.CompleteSegmentedUploadAsync(ticket, segmentIds);
    }

    public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
    {
        return provider.GetSegmentedUploadInfoAsync(ticket);
    }

    /// <summary>
    /// Text is encoded with DefaultBlobEncoding and stored as bytes, so GetStringAsync must decode
    /// with that same encoding for the text to round-trip.
    /// </summary>
    public Task PutStringAsync(BlobStorageFolders folder, string blobName, string content)
    {
        return provider.PutAsync(folder, blobName, Constants.DefaultBlobEncoding.GetBytes(content));
    }

    public Task PutStringAsync(BlobStorageFolders folder, Guid blobId, string content)
    {
        // Guid.ToString() gives the 36-character hyphenated lowercase form, so a blob written by
        // Guid can also be read by that string name.
        return PutStringAsync(folder, blobId.ToString(), content);
    }

    public async Task<string> GetStringAsync(BlobStorageFolders folder, string blobName)
    {
        // The whole blob is read into memory and decoded at once; what happens for a missing blob
        // is decided by provider.GetAsync.
        var buffer = await provider.GetAsync(folder, blobName);
        return Constants.DefaultBlobEncoding.GetString(buffer);
    }

    public Task<string> GetStringAsync(BlobStorageFolders folder, Guid blobId)
    {
        return GetStringAsync(folder, blobId.ToString());
    }
}
