/*
 * Wraps another IBlobStorage<BlobStorageFolders> and forwards each string-named call to it
 * unchanged, returning the provider's own task. Results, missing-blob behavior and exceptions
 * therefore all come from the provider. On top of that, it adds overloads taking a Guid blob id,
 * which turn the id into text and call this class's string overloads. Anything added to a string
 * overload therefore also applies to the matching Guid overload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Melsano.Amplia.Site.Classes;
using Melsano.Commons.BlobStorage;

namespace Melsano.Amplia.Site.Services
{
	public class BlobStorage : IBlobStorage<BlobStorageFolders>
	{
		/// <summary>
		/// The single backing store; every member of this class ends in a call on it.
		/// </summary>
		private readonly IBlobStorage<BlobStorageFolders> provider;
		public BlobStorage(IBlobStorage<BlobStorageFolders> provider)
		{
			this.provider = provider;
		}

		/// <summary>
		/// Name and SegmentLength are read from the provider on each access, not copied at
		/// construction.
		/// </summary>
		public string Name => provider.Name;

		public int SegmentLength => provider.SegmentLength;

		public Task<BlobInfo> GetBlobInfoAsync(BlobStorageFolders folder, string blobName)
		{
			return provider.GetBlobInfoAsync(folder, blobName);
		}

		public Task<Stream> OpenReadAsync(BlobStorageFolders folder, string blobName)
		{
			return provider.OpenReadAsync(folder, blobName);
		}

		/// <summary>
		/// The nullable Stream lets a missing blob come back as null; whether and when that happens
		/// is decided by the provider.
		/// </summary>
		public Task<Stream?> OpenReadIfExistsAsync(BlobStorageFolders folder, string blobName)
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

		public Task<byte[]?> GetIfExistsAsync(BlobStorageFolders folder, string blobName)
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

		/// <summary>
		/// The digest overloads without a HashAlgorithmName leave the choice of algorithm to the
		/// provider; the resulting BlobInfo is returned as the provider builds it.
		/// </summary>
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

		public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm)
		{
			return provider.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
		}

		public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm)
		{
			return provider.PutAndComputeDigestAsync(folder, blobName, content, digestAlgorithm);
		}

		/// <summary>
		/// The ticket string returned here is what UploadSegmentAsync, both
		/// CompleteSegmentedUploadAsync overloads and GetSegmentedUploadInfoAsync take, so it must
		/// be kept for the whole upload.
		/// </summary>
		public Task<string> StartSegmentedUploadAsync(BlobStorageFolders folder, string blobName)
		{
			return provider.StartSegmentedUploadAsync(folder, blobName);
		}

		/// <summary>
		/// segmentMD5 is passed through as given; this class neither computes nor checks it.
		/// </summary>
		public Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
		{
			return provider.UploadSegmentAsync(ticket, segmentNumber, segmentStream, segmentMD5);
		}

		/// <summary>
		/// An upload can be finished either by segment count or by the segment ids
		/// UploadSegmentAsync returned.
		/// </summary>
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

		// Blobs named by an entity id are stored under the id's text.

		public Task<byte[]> GetAsync(BlobStorageFolders folder, Guid blobId) => GetAsync(folder, blobId.ToString());

		/// <summary>
		/// Guid.ToString() uses the lowercase hyphenated "D" format, e.g.
		/// "00112233-4455-6677-8899-aabbccddeeff", so the string overloads reach the same blob only
		/// with that exact text.
		/// </summary>
		public Task<byte[]?> GetIfExistsAsync(BlobStorageFolders folder, Guid blobId) => GetIfExistsAsync(folder, blobId.ToString());

		public Task<Stream> OpenReadAsync(BlobStorageFolders folder, Guid blobId) => OpenReadAsync(folder, blobId.ToString());

		public Task<Stream> OpenWriteAsync(BlobStorageFolders folder, Guid blobId) => OpenWriteAsync(folder, blobId.ToString());

		public Task PutAsync(BlobStorageFolders folder, Guid blobId, byte[] content) => PutAsync(folder, blobId.ToString(), content);

		public Task PutAsync(BlobStorageFolders folder, Guid blobId, Stream stream) => PutAsync(folder, blobId.ToString(), stream);

		public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, Guid blobId, byte[] content) => PutAndComputeDigestAsync(folder, blobId.ToString(), content);

		public Task<BlobInfo> PutAndComputeDigestAsync(BlobStorageFolders folder, Guid blobId, Stream stream) => PutAndComputeDigestAsync(folder, blobId.ToString(), stream);

		/// <summary>
		/// Source and destination ids are each converted, so this equals the string CopyAsync
		/// called with both ids' "D" strings.
		/// </summary>
		public Task CopyAsync(BlobStorageFolders sourceFolder, Guid sourceId, BlobStorageFolders destFolder, Guid destId) => CopyAsync(sourceFolder, sourceId.ToString(), destFolder, destId.ToString());

		public Task DeleteAsync(BlobStorageFolders folder, Guid blobId) => DeleteAsync(folder, blobId.ToString());

		public Task DeleteIfExistsAsync(BlobStorageFolders folder, Guid blobId) => DeleteIfExistsAsync(folder, blobId.ToString());

		public Task<bool> ExistsAsync(BlobStorageFolders folder, Guid blobId) => ExistsAsync(folder, blobId.ToString());
	}
}
