using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage.AwsS3
{
    // ReSharper disable once ClassNeverInstantiated.Global
    /// <summary>
    /// Represents a StorageProvider instance that works against AWS S3.
    /// </summary>
    /// <remarks>
    /// NOTE: If this provider is going to be used from an AWS account other than the root account, an IAM user will need to be configured with the proper permisions to exercise the Blob Storage API. The policy that the user must have is as follows, where <b>{bucket-name}</b> is replaced with the actual name of the bucket being used.
    /// <code>
    /// {
    ///    "Version": "2012-10-17",
    ///    "Statement": [
    ///        {
    ///            "Sid": "BlobStorageControl",
    ///            "Action": ["s3:*"],
    ///            "Effect": "Allow",
    ///            "Resource": [
    ///                "arn:aws:s3:::{bucket-name}",
    ///                "arn:aws:s3:::{bucket-name}/*"
    ///            ]
    ///        }
    ///    ]
    /// }
    /// </code>
    /// </remarks>
    internal partial class AwsS3BlobStorageProvider : IBlobStorageProvider
    {
        /// <summary>
        /// Key under which the provider factory is registered in AddAwsS3.
        /// </summary>
        public const string ProviderType = "AwsS3";

        private readonly ILogger<AwsS3BlobStorageProvider> logger;
        private readonly IOptions<AwsS3BlobStorageOptions> options;
        private readonly IAmazonS3 amazonS3;

        private readonly IBlobStorageResourceManager resourceManager;

        /// <summary>
        /// Indicates the existence of any functions to put or edit storage objects
        /// </summary>
        public bool CanPut
        {
            get { return true; }
        }

        /// <summary>
        /// Read on every call, so every operation uses the bucket from the options passed at
        /// construction.
        /// </summary>
        protected string BucketName => options.Value.BucketName;


        /// <summary>
        /// Constructor.
        /// </summary>
        public AwsS3BlobStorageProvider(
            ILogger<AwsS3BlobStorageProvider> logger,
            IOptions<AwsS3BlobStorageOptions> options,
            IAmazonS3 amazonS3,
            IBlobStorageResourceManager resourceManager)
        {
            this.logger = logger;
            this.options = options;
            this.amazonS3 = amazonS3;
            this.resourceManager = resourceManager;
        }

         /// <summary>
        /// Copies a blob asynchronously.
        /// </summary>
        /// <param name="sourceFolder">Source folder name containing the blob to be copied.</param>
        /// <param name="sourceName">Source name of the blob to be copied.</param>
        /// <param name="destFolder">Destination folder name to copy the source blob to.</param>
        /// <param name="destName">Destination blob name for the copy.</param>
        /// <returns>Awaitable task.</returns>
        public async Task CopyAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            try
            {
                // Source and destination are always the same bucket, so only keys differ.
                var request = new CopyObjectRequest
                {
                    SourceBucket = BucketName,
                    SourceKey = BlobUtil.FormatBlobName(sourceFolder, sourceName),
                    DestinationBucket = BucketName,
                    DestinationKey = BlobUtil.FormatBlobName(destFolder, destName)
                };

                await amazonS3.CopyObjectAsync(request);
            }
            catch (Exception ex)
            {
                throw new BlobStorageException(
                    "An error has occurred while copying " + sourceFolder + ":" + sourceName + " to " + destFolder + ":" + destName, ex);
            }
        }

        /// <summary>
        /// Deletes a blob in the storage.
        /// </summary>
        /// <param name="folder">The destination folder.</param>
        /// <param name="blobName">The destination blob name.</param>
        /// <returns>Awaitable task.</returns>
        public async Task DeleteAsync(string folder, string blobName)
        {
            // Deleting a missing key raises no S3 error, so DeleteIfExistsAsync's catch normally
            // never fires.
            await runFuncAsync(folder, blobName, async () => 
                await amazonS3.DeleteObjectAsync(options.Value.BucketName, BlobUtil.FormatBlobName(folder, blobName)));
            // NOTE: S3 DeleteObjectAsync doesn't throw an exception if the object doesn't exist.
        }

        /// <summary>
        /// Deletes a blob if it exists in the storage.
        /// </summary>
        /// <param name="folder">The destination folder.</param>
        /// <param name="blobName">The destination blob name.</param>
        /// <returns>Awaitable task.</returns>
        public async Task DeleteIfExistsAsync(string folder, string blobName)
        {
            try
            {
                await DeleteAsync(folder, blobName);
            }
            catch (BlobNotFoundException)
            {
                // This is expected
            }
        }

        /// <summary>
        /// Indicates whether a blob exists or not.
        /// </summary>
        /// <param name="folder">The source folder.</param>
        /// <param name="blobName">The source blob name.</param>
        /// <returns>Awaitable result.</returns>
        public async Task<bool> ExistsAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder, blobName, async () =>
            {
                try
                {
                    // A HEAD request; a missing key comes back as NotFound rather than NoSuchKey,
                    // which is why both codes are matched.
                    await amazonS3.GetObjectMetadataAsync(BucketName, BlobUtil.FormatBlobName(folder, blobName));
                    return true;
                }
                catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NotFound || ex.ErrorCode == AwsS3ErrorCodes.NoSuchKey)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Retrieves a blob's information.
        /// </summary>
        /// <param name="folder">Folder the blob is contained in.</param>
        /// <param name="blobName">The source blob name.</param>
        /// <returns>Awaitable task.</returns>
        public async Task<BlobInfo> GetBlobInfoAsync(string folder, string blobName)
        {
            // Wrapped in runFuncAsync, so a missing blob surfaces as BlobNotFoundException.
            var response = await runFuncAsync(folder, blobName, async () =>
                await amazonS3.GetObjectMetadataAsync(BucketName, BlobUtil.FormatBlobName(folder, blobName)));

            return new BlobInfo
            (
                folder: folder,
                name: blobName,
                length: response.ContentLength,
                checksum: parseETag(response.ETag)
            );
        }

        /// <summary>
        /// Retrieves the list of blobs for a folder.
        /// </summary>
        /// <param name="folder">Folder the blob is contained in.</param>
        /// <returns>Awaitable task.</returns>
        public async Task<List<BlobBasicInfo>> ListFolderAsync(string folder)
        {
            try
            {
                var result = new List<BlobBasicInfo>();
                ListObjectsV2Response response = null;

                do
                {
                    // Repeats until S3 stops returning a continuation token; the first request
                    // sends null to start from the beginning.
                    response = await amazonS3.ListObjectsV2Async(new ListObjectsV2Request
                    {
                        BucketName = BucketName,
                        Prefix = BlobUtil.FormatBlobName(folder, ""),
                        ContinuationToken = response?.NextContinuationToken // null if not specified
                    });

                    // S3Objects can be null on an empty page; treat that as no objects.
                    var s3Objects = response.S3Objects ?? Enumerable.Empty<S3Object>();

                    result.AddRange(
                        s3Objects.Select(o => new BlobInfo(
                            folder: folder,
                            name: BlobUtil.RemoveFolderFromBlobName(folder.ToLower(), o.Key),
                            length: o.Size ?? throw new InvalidOperationException("Expected Size property to be filled, found null instead"),
                            checksum: parseETag(o.ETag))));
                } while (response.NextContinuationToken != null);

                return result;
            }
            catch (Exception ex)
            {
                throw new BlobStorageException(
                    "Error listing contents of folder " + folder, ex);
            }
        }

        /// <summary>
        /// Moves a blob asynchronously.
        /// </summary>
        /// <param name="sourceFolder">Source folder name containing the blob to be moved.</param>
        /// <param name="sourceName">Source name of the blob to be moved.</param>
        /// <param name="destFolder">Destination folder name to move the source blob to.</param>
        /// <param name="destName">Destination blob name for the move.</param>
        /// <returns>Awaitable task.</returns>
        public async Task MoveAsync(string sourceFolder, string sourceName, string destFolder, string destName)
        {
            // Copy first and let its failure propagate; the source is deleted only after a
            // successful copy.
            await CopyAsync(sourceFolder, sourceName, destFolder, destName);

            try
            {
                await DeleteAsync(sourceFolder, sourceName);
            }
            catch (Exception ex)
            {
                // A failed delete is only logged: the destination already exists, so the move
                // counts as done and the source copy remains.
                logger.LogWarning(BlobStorageEventId.BlobStranded, ex, "Could not remove blob {SourceFolder} {SourceName} after copying to {DestFolder} {DestName} during move operation. The error was ignored, and the source blob was left stranded.", sourceFolder, sourceName, destFolder, destName);
            }
        }

        /// <summary>
        /// Opens a blob for reading asynchronously.
        /// </summary>
        /// <remarks>After use, the stream needs to be disposed.</remarks>
        /// <param name="folder">Folder of the blob.</param>
        /// <param name="blobName">Blob name.</param>
        /// <returns>Awaitable result containing the read stream.</returns>
        public async Task<Stream> OpenReadAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder, blobName, async () =>
                await amazonS3.GetObjectStreamAsync(BucketName, BlobUtil.FormatBlobName(folder, blobName), null));
        }

        public async Task<Stream> OpenReadIfExistsAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder, blobName, async () =>
            {
                try
                {
                    // Missing keys return null instead of throwing; other errors still go through
                    // runFuncAsync.
                    return await amazonS3.GetObjectStreamAsync(BucketName, BlobUtil.FormatBlobName(folder, blobName), null);
                }
                catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NotFound || ex.ErrorCode == AwsS3ErrorCodes.NoSuchKey)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Opens a blob for writing asynchronously.
        /// </summary>
        /// <remarks>After use, the stream needs to be disposed.</remarks>
        /// <param name="folder">Folder of the blob.</param>
        /// <param name="blobName">Blob name.</param>
        /// <returns>Awaitable result containing the write stream.</returns>
        public async Task<Stream> OpenWriteAsync(string folder, string blobName)
        {
            return await runFuncAsync(folder, blobName, async () =>
            {
                // NOTE: this checks existence and applies access condition if needed
                await ExistsAsync(folder, blobName);

                // The returned stream is built with this provider and the resource manager, so it
                // writes through them when flushed or disposed.
                return await BlobOutputStream.CreateAsync(this, resourceManager, folder, blobName);
            });
        }

        /// <summary>
        /// Puts a blob asynchronously.
        /// </summary>
        /// <param name="folder">Folder of the blob.</param>
        /// <param name="blobName">Blob name.</param>
        /// <param name="stream">Stream to read from.</param>
        /// <returns>Awaitable result.</returns>
        public async Task PutAsync(string folder, string blobName, Stream stream)
        {
            await runFuncAsync(folder, blobName, async () =>
            {
                var formattedBlobName = BlobUtil.FormatBlobName(folder, blobName);

                // Seekable input goes straight to the SDK; NonDisposingStream keeps the SDK from
                // closing the caller's stream.
                if (stream.CanSeek)
                {
                    // The SDK demands a stream it can seek and transaction with specified length. Using an intermediate stream doesn't help for that.
                    await amazonS3.UploadObjectFromStreamAsync(BucketName, formattedBlobName, new NonDisposingStream(stream), null);
                }
                else
                {
                    // Write to a file, then read from there. Rather unfortunate, but here's the best I can think of for this case.
                    var bufferFilePath = Path.GetTempFileName();
                    // Non-seekable input is spooled to a temp file so the SDK gets a seekable
                    // stream of known length.
                    try
                    {
                        using (var bufferFileStream = File.Open(bufferFilePath, FileMode.Open, FileAccess.ReadWrite))
                        {
                            await stream.CopyToAsync(bufferFileStream);
                            // Rewind after the copy, or the upload would start at the end and send
                            // nothing.
                            bufferFileStream.Position = 0;
                            await amazonS3.UploadObjectFromStreamAsync(BucketName, formattedBlobName, bufferFileStream, null);
                        }
                    }
                    finally
                    {
                        // If the temp file is still locked or otherwise can't be removed, deletion
                        // is handed to the resource manager instead of failing the upload.
                        try { File.Delete(bufferFilePath); }
                        catch { resourceManager.ScheduleFileDeletion(bufferFilePath); }
                    }
                }
                // Dummy result so the generic runFuncAsync can wrap a call that has no value.
                return 0;
            });
        }

        /// <summary>
        /// Maps NotFound and NoSuchKey to BlobNotFoundException and wraps every other error in
        /// BlobStorageException. Exceptions that already are BlobStorageException pass through
        /// unchanged, so nested calls aren't wrapped twice.
        /// </summary>
        private async Task<T> runFuncAsync<T>(string folder, string blobName, Func<Task<T>> asyncFunc)
        {
            try
            {
                return await asyncFunc();
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NotFound || ex.ErrorCode == AwsS3ErrorCodes.NoSuchKey)
            {
                throw new BlobNotFoundException("Blob not found -- " + folder + ":" + blobName, ex);
            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException("A storage error has occurred for " + folder + ":" + blobName, ex);
            }
        }

        #region Segmented Upload

        /// <summary>
        /// Gets the size of an individual blob segment, in bytes.
        /// </summary>
        /// <value>5 MB</value>
        public int SegmentLength => 5 * 1024 * 1024;

        /// <summary>
        /// Starts a segmented upload asynchronously.
        /// </summary>
        /// <param name="folder">Destination folder to upload the blob.</param>
        /// <param name="blobName">Name of the blob.</param>
        /// <returns>Awaitable result containing a ticket for the operation.</returns>
        public async Task<string> StartSegmentedUploadAsync(string folder, string blobName)
        {
            try
            {
                return await runFuncAsync(folder, blobName, async () =>
                {
                    var startResult = await amazonS3.InitiateMultipartUploadAsync(BucketName,
                        BlobUtil.FormatBlobName(folder, blobName));

                    // The ticket carries folder, blob name and S3 upload id, so later calls need
                    // nothing but the ticket.
                    return SegmentedUploadTicketInfo.CreateTicket(folder, blobName, startResult.UploadId);
                });
            }
            catch (Exception e) when (!(e is BlobStorageException))
            {
                throw new BlobStorageException($"Error initiating multipart upload of blob {folder}:{blobName}", e);
            }
        }

        /// <summary>
        /// Uploads a blob segment asynchronously.
        /// </summary>
        /// <param name="ticket">A ticket for the upload operation.</param>
        /// <param name="segmentNumber">Number of the segment being uploaded.</param>
        /// <param name="segmentStream">Stream containing the segment data to upload.</param>
        /// <param name="segmentMD5">Expected MD5 hash of the segment being uploaded.</param>
        /// <throws cref="InvalidOperationException"/>
        /// <throws cref="BlobNotFoundException"/>
        /// <throws cref="BlobInvalidUploadTicketException"/>
        /// <throws cref="BlobCorruptedSegmentException"/>
        /// <throws cref="BlobStorageException"/>
        /// <returns>Awaitable result containing an identifier for the segment, to be used when completing the upload operation.</returns>
        public async Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream,
            byte[] segmentMD5)
        {
            try
            {
                using (var buffer = new MemoryStream())
                {
                    // Copying into memory gives the SDK a seekable stream positioned at zero; the
                    // whole segment, about 5 MB, is held in memory.
                    await segmentStream.CopyToAsync(buffer); // NOTE: this is needed because theh SDK can't set a stream pointer to zero when uploading
                    buffer.Seek(0, SeekOrigin.Begin);

                    var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);

                    var req = new UploadPartRequest
                    {
                        BucketName = BucketName,
                        Key = BlobUtil.FormatBlobName(ticketInfo.Folder, ticketInfo.BlobName),
                        UploadId = ticketInfo.UploadId,
                        PartNumber = segmentNumber + 1, // part numbers start at 1
                        InputStream = buffer,
                        MD5Digest = segmentMD5 != null ? Convert.ToBase64String(segmentMD5) : null
                    };

                    var resp = await amazonS3.UploadPartAsync(req);

                    // The part ETag is the segment id the caller later passes to
                    // CompleteSegmentedUploadAsync.
                    return resp.ETag;
                }
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NotFound || ex.ErrorCode == AwsS3ErrorCodes.NoSuchKey)
            {
                throw new BlobNotFoundException(
                    string.Format("Could not find blob with key for blob segment {0} with ticket {1}", segmentNumber, ticket),
                    ex);
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NoSuchUpload)
            {
                throw new BlobInvalidUploadTicketException(
                    string.Format("Could not find upload for blob segment {0} with ticket {1}", segmentNumber, ticket), ex);
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.BadDigest)
            {
                throw new BlobCorruptedSegmentException(
                    string.Format("The segment data does not match the digest for blob segment {0} with ticket {1}", segmentNumber, ticket), ex);
            }
            catch (Exception ex)
            {
                throw new BlobStorageException(
                    $"Error uploading blob segment {segmentNumber} with {ticket}", ex);
            }
        }

        /// <summary>
        /// Commits a segmented upload operation asynchronously.
        /// </summary>
        /// <param name="ticket">The upload ticket.</param>
        /// <param name="segmentCount">The count of segments for the operation.</param>
        /// <returns>Awaitable task.</returns>
        public async Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
        {
            try
            {
                var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);
                var key = BlobUtil.FormatBlobName(ticketInfo.Folder, ticketInfo.BlobName);

                var segmentDict = await runFuncAsync(ticketInfo.Folder, ticketInfo.BlobName, async () =>
                {
                    var parts = new List<PartDetail>();
                    ListPartsResponse partResponse = null;

                    // Get part list from S3
                    // NOTE: paging is available in S3; if we're uploading more than 1000 segments then we need to get all the pages
                    do
                    {
                        // Pages through the part list. The first request sends a null marker;
                        // later ones resume from NextPartNumberMarker.
                        partResponse = await amazonS3.ListPartsAsync(new ListPartsRequest
                        {
                            BucketName = BucketName,
                            Key = key,
                            UploadId = ticketInfo.UploadId,
                            PartNumberMarker = partResponse?.NextPartNumberMarker.ToString()
                        });

                        var responseParts = partResponse.Parts ?? Enumerable.Empty<PartDetail>();

                        parts.AddRange(responseParts);
                    } while (partResponse.IsTruncated ?? throw new InvalidOperationException("Expected IsTruncated property to be filled, found null instead"));

                    return parts;
                });

                var dict = new Dictionary<int, string>();

                // Convert part list to dictionary
                segmentDict.ForEach(p => dict[(p.PartNumber ?? throw new InvalidOperationException("Expected PartNumber property to be filled, found null instead")) - 1] = p.ETag);

                // Get segment id's
                var segmentIds = Enumerable.Range(0, segmentCount).Select(n =>
                {
                    if (!dict.TryGetValue(n, out var id))
                    {
                        throw new InvalidOperationException(
                            $"Segment not found on storage: {n}");
                    }

                    return id;
                });

                await CompleteSegmentedUploadAsync(ticket, segmentIds);
            }
            catch (Exception ex) when (!(ex is BlobStorageException))
            {
                throw new BlobStorageException($"Error completing multipart upload of blob with ticket {ticket}", ex);
            }
        }

        /// <summary>
        /// S3 returns ETags wrapped in double quotes; this captures the inner text.
        /// </summary>
        static readonly Regex ETagRegex = new Regex(@"^""(.+)""$", RegexOptions.Compiled);

        static string parseETag(string eTag)
        {
            if (string.IsNullOrEmpty(eTag))
                throw new FormatException("Object has an empty ETag");

            var match = ETagRegex.Match(eTag);

            if (!match.Success)
                return eTag;

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Commits a segmented upload operation asynchronously.
        /// </summary>
        /// <param name="ticket">The upload ticket.</param>
        /// <param name="segmentIds">The list of segment IDs to commit, in the order to be assembled into the final blob.</param>
        /// <returns>Awaitable task.</returns>
        public async Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            try
            {
                var ticketInfo = SegmentedUploadTicketInfo.FromTicket(ticket);

                // Numbers parts 1, 2, 3… in enumeration order, so the ids must be given in segment
                // order with none skipped.
                var partsCount = 1;
                var req = new CompleteMultipartUploadRequest
                {
                    BucketName = BucketName,
                    Key = BlobUtil.FormatBlobName(ticketInfo.Folder, ticketInfo.BlobName),
                    UploadId = ticketInfo.UploadId,
                    PartETags = segmentIds.Select(id => new PartETag {PartNumber = partsCount++, ETag = id}).ToList()
                };

                await amazonS3.CompleteMultipartUploadAsync(req);
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NoSuchKey)
            {
                throw new BlobNotFoundException($"Could not find blob with key for blob with ticket {ticket}", ex);
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == AwsS3ErrorCodes.NoSuchUpload)
            {
                throw new BlobInvalidUploadTicketException($"Could not find upload for blob ticket {ticket}", ex);
            }
            catch (Exception ex)
            {
                throw new BlobStorageException($"Error completing segment upload for blob {ticket}", ex);
            }
        }

        /// <summary>
        /// Only decodes the ticket; storage is not contacted, so an expired or unknown upload id is
        /// not detected here.
        /// </summary>
        public Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            var info = SegmentedUploadTicketInfo.FromTicket(ticket);

            return Task.FromResult((info.Folder, info.BlobName));
        }

        #endregion Segmented Upload
    }
}
