/*
 * Stores and retrieves blobs in one Amazon S3 bucket, and each blob is addressed by a Guid that
 * getBlobKey turns into an object key. The constructor parses a semicolon-separated configuration
 * into credentials and a bucket name. It builds one client, fixed to the South America (São Paulo)
 * region, that every method shares. Large uploads take three calls in order:
 * BeginMultipartUploadAsync returns an upload id, and UploadPartAsync and EndMultipartUploadAsync
 * take that id as the ticket. Reads, deletes and size lookups turn S3's NoSuchKey error into
 * BlobNotFoundException.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Classes.BlobStorage
{
    public class AmazonS3StorageService: IBlobStorageService
    {
        IAmazonS3 S3Client;

        /// <summary>
        /// Nome do bucket para armazenar os blobs
        /// </summary>
        private string BucketName;
        /// <summary>
        /// Each part is 5 MiB (5 * 1024 * 1024 = 5,242,880 bytes). S3 requires at least this size
        /// for every part of a multipart upload except the last.
        /// </summary>
        public int PartSize { get { return 5 * 1024 * 1024; } }

        /// <summary>
        /// The configuration must look like "accessKey;secretKey;bucket". A null or empty string,
        /// or one with fewer than three fields, throws before any client is created.
        /// </summary>
        public AmazonS3StorageService(string configuration)
        {
            string accessKey, secretKey;
            ParseConfiguration(configuration, out accessKey, out secretKey, out BucketName);

            S3Client = new AmazonS3Client(accessKey, secretKey, RegionEndpoint.SAEast1);
        }

        /// <summary>
        /// Starts a multipart upload at the blob's key and returns S3's upload id. Callers must
        /// pass that id as the ticket to every part and to the completing call. Any failure is
        /// wrapped in a BlobStorageException that carries the blob id.
        /// </summary>
        public async Task<string> BeginMultipartUploadAsync(Guid id)
        {
            try
            {
                var response = await S3Client.InitiateMultipartUploadAsync(
                    BucketName, getBlobKey(id)
                );
                return response.UploadId;
            }
            catch (Exception ex)
            {
                throw new BlobStorageException(id, $"Error initiating multipart upload of blob {id}", ex);
            }
            
        }

        public async Task<string> UploadPartAsync(Guid id, string ticket, int partNumber, Stream partStream, byte[] partMD5)
        {
            // Callers number parts from zero while S3 numbers them from 1, so part 0 is sent as
            // part 1. EndMultipartUploadAsync applies the same shift, and the two must stay in
            // step. Callers must keep the returned ETag for completion.
            var response = await S3Client.UploadPartAsync(new UploadPartRequest
            {
                BucketName = BucketName,
                Key = getBlobKey(id),
                UploadId = ticket,
                PartNumber = partNumber + 1,
                PartSize = partStream.Length,
                InputStream = partStream
            });
            return response.ETag;
        }

        public async Task EndMultipartUploadAsync(Guid id, string ticket, System.Collections.Generic.IEnumerable<UploadPart> parts)
        {
            // Each part is listed with its ETag, using the same +1 part number that was used when
            // it was uploaded, so S3 can assemble the object.
            await S3Client.CompleteMultipartUploadAsync(new CompleteMultipartUploadRequest
            {
                BucketName = BucketName,
                Key = getBlobKey(id),
                UploadId = ticket,
                PartETags = parts.Select(p => new PartETag { PartNumber = p.PartNumber + 1, ETag = p.ETag }).ToList()
            });
        }

        public async Task UploadAsync(Guid id, Stream content)
        {
            var request = new PutObjectRequest
            {
                BucketName = BucketName,
                Key = getBlobKey(id),
                InputStream = content
            };
            // The content length is read from the stream, so content must be a stream whose Length
            // is available, such as a seekable stream.
            request.Headers.ContentLength = content.Length;
            var response = await S3Client.PutObjectAsync(request);
        }

        /// <summary>
        /// Returns the object's body stream, which the caller must dispose. A NoSuchKey error code
        /// becomes BlobNotFoundException, and any other error passes through unchanged.
        /// </summary>
        public async Task<Stream> OpenReadAsync(Guid id)
        {
            try
            {
                return await S3Client.GetObjectStreamAsync(BucketName, getBlobKey(id), null);
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == ErrorCodes.NoSuchKey.ToString())
            {
                throw new BlobNotFoundException(id, ex);
            }
        }

        public async Task DeleteAsync(Guid id)
        {
            try
            {
                await S3Client.DeleteObjectAsync(BucketName, getBlobKey(id));
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == ErrorCodes.NoSuchKey.ToString())
            {
                throw new BlobNotFoundException(id, ex);
            }
        }

        /// <summary>
        /// Only the object's metadata is fetched, so the size comes back without downloading the
        /// content.
        /// </summary>
        public async Task<long> GetSizeAsync(Guid id)
        {
            try
            {
                var metadata = await S3Client.GetObjectMetadataAsync(
                    BucketName, getBlobKey(id)
                );
                return metadata.ContentLength;
            }
            catch (AmazonS3Exception ex) when (ex.ErrorCode == ErrorCodes.NoSuchKey.ToString())
            {
                throw new BlobNotFoundException(id, ex);
            }
        }

        #region Auxiliary methods

        /// <summary>
        /// Splits on ';' and takes the first three fields, ignoring any extra ones. A missing field
        /// raises an index error, which is replaced by the generic "Invalid Amazon S3
        /// Configuration" exception.
        /// </summary>
        private static void ParseConfiguration(string config, out string accessKey, out string secretKey, out string bucket)
        {
            if (string.IsNullOrEmpty(config))
            {
                throw new Exception($"Amazon S3 is not configured");
            }
            try
            {
                var configSplit = config.Split(';');
                accessKey = configSplit[0];
                secretKey = configSplit[1];
                bucket = configSplit[2];
            }
            catch
            {
                throw new Exception("Invalid Amazon S3 Configuration");
            }
        }

        /// <summary>
        /// Spreads keys over prefixes built from the Guid's default hyphenated text. For example,
        /// an id whose text starts with "3f2a" becomes "3f/2a/" followed by the full id.
        /// </summary>
        private static string getBlobKey(Guid id)
        {
            var idStr = id.ToString();
            return $"{idStr.Substring(0, 2)}/{idStr.Substring(2, 2)}/{idStr}";
        }

        #endregion

        /// <summary>
        /// The ToString text of these names is compared with AmazonS3Exception.ErrorCode. This
        /// class checks only NoSuchKey.
        /// </summary>
        private enum ErrorCodes
        {
            /// <summary>
            /// The specified key or upload does not exist
            /// </summary>
            NoSuchKey, NoSuchUpload,

            /// <summary>
            /// The Content-MD5 you specified did not match what we received
            /// </summary>
            BadDigest,
        }
    }
}
