/*
 * Stores blobs as block blobs in a single Azure container and can encrypt their contents on the
 * client. Every operation first awaits the shared container-creation task, then gets a blob client
 * for the name built by BlobUtil.FormatBlobName. Calls wrapped in runAsync turn a 404 from the
 * service into BlobNotFoundException. Copy and move download the blob and upload it again through
 * this provider. A segmented upload passes a ticket (base64url JSON of folder and name) to each
 * call, stages each segment as a block whose ID comes from its number, and ends by committing the
 * block list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using global::Azure;
using global::Azure.Storage;
using global::Azure.Storage.Blobs;
using global::Azure.Storage.Blobs.Models;
using global::Azure.Storage.Blobs.Specialized;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.Azure;

/// <summary>
/// Keeps blobs as block blobs of one container (created on first use). With EncryptionEnabled, contents are
/// encrypted on the client with keys wrapped by <see cref="DataProtectionKeyEncryptionKey"/>.
/// </summary>
internal class AzureBlobStorageProvider : IBlobStorageProvider {

	/// <summary>
	/// Built with the encryption options when they are enabled, and shared by every operation of
	/// the provider.
	/// </summary>
	private readonly BlobContainerClient container;
	private readonly ILogger<AzureBlobStorageProvider> logger;
	private readonly IBlobStorageResourceManager resourceManager;
	/// <summary>
	/// Holds one creation task for the provider's lifetime, so CreateIfNotExistsAsync is requested
	/// at most once and every later caller awaits the same task.
	/// </summary>
	private readonly Lazy<Task> containerCreation;

	public AzureBlobStorageProvider(
		IOptions<AzureBlobStorageOptions> options,
		ILoggerFactory loggerFactory,
		IDataProtectionProvider dataProtectionProvider,
		IBlobStorageResourceManager resourceManager,
		IOptions<BlobStorageServicesOptions> servicesOptions
	) {
		this.logger = loggerFactory.CreateLogger<AzureBlobStorageProvider>();
		this.resourceManager = resourceManager;
		var clientOptions = new SpecializedBlobClientOptions();
		if (options.Value.EncryptionEnabled) {
			// The "DataProtection" wrap algorithm is the value handed to the key encryption key
			// when content keys are wrapped and unwrapped.
			clientOptions.ClientSideEncryption = new ClientSideEncryptionOptions(ClientSideEncryptionVersion.V2_0) {
				KeyEncryptionKey = new DataProtectionKeyEncryptionKey(dataProtectionProvider),
				KeyWrapAlgorithm = "DataProtection",
			};
		}
		this.container = new BlobContainerClient(options.Value.ConnectionString, options.Value.ContainerName, clientOptions);
		// Creation waits for the first operation, so the constructor makes no network call.
		this.containerCreation = new Lazy<Task>(() => this.container.CreateIfNotExistsAsync());
	}

	/// <summary>
	/// 4 × 1024 × 1024 = 4,194,304 bytes per segment.
	/// </summary>
	public int SegmentLength => 4 * 1024 * 1024;

	public bool CanPut => true;

	private async Task<BlobClient> getBlobAsync(string folder, string blobName) {
		// The container must exist before any blob request, so each accessor awaits the creation
		// task first.
		await this.containerCreation.Value;
		return this.container.GetBlobClient(BlobUtil.FormatBlobName(folder, blobName));
	}

	/// <summary>
	/// Segments are staged as blocks, which the client-side encryption of the SDK does not support.
	/// </summary>
	private async Task<BlockBlobClient> getBlockBlobAsync(string folder, string blobName) {
		await this.containerCreation.Value;
		return this.container.GetBlockBlobClient(BlobUtil.FormatBlobName(folder, blobName));
	}

	/// <summary>
	/// Only status 404 is translated, for example into "Blob not found -- docs:a.pdf". Every other
	/// failure passes through unchanged.
	/// </summary>
	private static async Task<T> runAsync<T>(string folder, string blobName, Func<Task<T>> func) {
		try {
			return await func();
		} catch (RequestFailedException ex) when (ex.Status == 404) {
			throw new BlobNotFoundException("Blob not found -- " + folder + ":" + blobName, ex);
		}
	}

	/// <summary>
	/// A missing source raises BlobNotFoundException through runAsync. The destination is
	/// overwritten by PutAsync. The 0 is returned only to satisfy runAsync's result type.
	/// </summary>
	public Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName) =>
		runAsync(sourceFolder, sourceName, async () => {
			// Copied through the client so that encrypted contents stay readable under the destination name.
			using var source = await this.OpenReadAsync(sourceFolder, sourceName);
			await this.PutAsync(destFolder, destName, source);
			return 0;
		});

	/// <summary>
	/// The destination is written before the source is removed. If the copy fails, the source stays
	/// untouched and the error propagates. If only the delete fails, it is logged as BlobStranded
	/// and not thrown, so the blob then exists under both names.
	/// </summary>
	public async Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName) {
		await this.CopyAsync(sourceFolder, sourceName, destFolder, destName);
		try {
			await this.DeleteAsync(sourceFolder, sourceName);
		} catch (Exception ex) {
			this.logger.LogWarning(BlobStorageEventId.BlobStranded, ex, "Could not remove blob {SourceFolder} {SourceName} after copying to {DestFolder} {DestName} during move operation.", sourceFolder, sourceName, destFolder, destName);
		}
	}

	/// <summary>
	/// A missing blob raises BlobNotFoundException. The Status value is returned only to give
	/// runAsync a result.
	/// </summary>
	public Task DeleteAsync(string folder, string blobName) =>
		runAsync(folder, blobName, async () => (await (await this.getBlobAsync(folder, blobName)).DeleteAsync()).Status);

	/// <summary>
	/// Not wrapped in runAsync because a missing blob is not an error here.
	/// </summary>
	public async Task DeleteIfExistsAsync(string folder, string blobName) =>
		await (await this.getBlobAsync(folder, blobName)).DeleteIfExistsAsync();

	public async Task<bool> ExistsAsync(string folder, string blobName) =>
		(await (await this.getBlobAsync(folder, blobName)).ExistsAsync()).Value;

	public Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName) =>
		runAsync(folder, blobName, async () => {
			var props = (await (await this.getBlobAsync(folder, blobName)).GetPropertiesAsync()).Value;
			return new BlobInfo(folder, blobName, props.ContentLength, props.ContentHash);
		});

	/// <summary>
	/// Lists by the folder's name prefix and strips the folder from each name. A missing
	/// ContentLength is reported as 0.
	/// </summary>
	public async Task<List<BlobBasicInfo>> ListFolderAsync(string folder) {
		await this.containerCreation.Value;
		var result = new List<BlobBasicInfo>();
		await foreach (var item in this.container.GetBlobsAsync(BlobTraits.None, BlobStates.None, BlobUtil.FormatBlobName(folder, string.Empty), default)) {
			result.Add(new BlobInfo(folder, BlobUtil.RemoveFolderFromBlobName(folder, item.Name), item.Properties.ContentLength ?? 0, item.Properties.ContentHash));
		}
		return result;
	}

	/// <summary>
	/// The caller owns and disposes the returned download stream. A missing blob is detected when
	/// the download starts.
	/// </summary>
	public Task<Stream> OpenReadAsync(string folder, string blobName) =>
		runAsync(folder, blobName, async () => (await (await this.getBlobAsync(folder, blobName)).DownloadStreamingAsync()).Value.Content);

	/// <summary>
	/// Returns null instead of throwing when the blob does not exist.
	/// </summary>
	public async Task<Stream> OpenReadIfExistsAsync(string folder, string blobName) {
		try {
			return await this.OpenReadAsync(folder, blobName);
		} catch (BlobNotFoundException) {
			return null;
		}
	}

	public async Task<Stream> OpenWriteAsync(string folder, string blobName) {
		// The container is ensured here because the output stream receives this provider and the
		// resource manager.
		await this.containerCreation.Value;
		return await BlobOutputStream.CreateAsync(this, this.resourceManager, folder, blobName);
	}

	public async Task PutAsync(string folder, string blobName, Stream stream) {
		// Uploads through the BlobClient, so client-side encryption applies. An existing blob is
		// replaced.
		await (await this.getBlobAsync(folder, blobName)).UploadAsync(stream, overwrite: true);
	}

	#region Segmented upload

	private record UploadTicket(string Folder, string BlobName);

	/// <summary>
	/// Any failure while decoding the base64url text or the JSON is rethrown as
	/// BlobInvalidUploadTicketException.
	/// </summary>
	private static UploadTicket readTicket(string ticket) {
		try {
			return JsonSerializer.Deserialize<UploadTicket>(BlobUtil.ConvertFromBase64UrlString(ticket));
		} catch (Exception ex) {
			throw new BlobInvalidUploadTicketException("Invalid upload ticket", ex);
		}
	}

	/// <summary>
	/// Segment 7 becomes "000007", whose ASCII bytes encode to "MDAwMDA3". Padding to six digits
	/// gives every number from 0 to 999999 an ID of the same length, which the service requires for
	/// all blocks of one blob.
	/// </summary>
	private static string getBlockId(int segmentNumber) => Convert.ToBase64String(Encoding.ASCII.GetBytes(segmentNumber.ToString("D6")));

	/// <summary>
	/// The ticket only encodes folder and name. Nothing is stored until the first segment is
	/// staged.
	/// </summary>
	public Task<string> StartSegmentedUploadAsync(string folder, string blobName) =>
		Task.FromResult(BlobUtil.ConvertToBase64UrlString(JsonSerializer.SerializeToUtf8Bytes(new UploadTicket(folder, blobName))));

	/// <summary>
	/// When segmentMD5 is given, the service checks the block against it and an Md5Mismatch becomes
	/// BlobCorruptedSegmentException. When it is null, no options are passed. The returned block ID
	/// can be passed to CompleteSegmentedUploadAsync.
	/// </summary>
	public async Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5) {
		var info = readTicket(ticket);
		var blockId = getBlockId(segmentNumber);
		try {
			await (await this.getBlockBlobAsync(info.Folder, info.BlobName)).StageBlockAsync(blockId, segmentStream, segmentMD5 != null ? new BlockBlobStageBlockOptions { TransferValidation = new UploadTransferValidationOptions { ChecksumAlgorithm = StorageChecksumAlgorithm.MD5, PrecalculatedChecksum = segmentMD5 } } : null);
		} catch (RequestFailedException ex) when (ex.ErrorCode == "Md5Mismatch") {
			throw new BlobCorruptedSegmentException($"The segment data does not match the digest for blob segment {segmentNumber}", ex);
		}
		return blockId;
	}

	/// <summary>
	/// Assumes segments numbered from 0. A count of 3 commits the IDs for 0, 1 and 2 in that order.
	/// </summary>
	public Task CompleteSegmentedUploadAsync(string ticket, int segmentCount) =>
		this.CompleteSegmentedUploadAsync(ticket, Enumerable.Range(0, segmentCount).Select(getBlockId));

	public async Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds) {
		var info = readTicket(ticket);
		// The committed blocks become the blob's content, in the order listed.
		await (await this.getBlockBlobAsync(info.Folder, info.BlobName)).CommitBlockListAsync(segmentIds);
	}

	/// <summary>
	/// Only decodes the ticket. The storage is not contacted.
	/// </summary>
	public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket) {
		var info = readTicket(ticket);
		return Task.FromResult((info.Folder, info.BlobName));
	}

	#endregion

}
