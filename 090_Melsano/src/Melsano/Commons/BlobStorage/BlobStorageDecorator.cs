using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Decorator fot a <see cref="IBlobStorage{TBlobStorageFolders}"/>.
    /// </summary>
    public abstract class BlobStorageDecorator<TBlobStorageFolders> : IBlobStorage<TBlobStorageFolders>
    {
        #region private fields

        /// <summary>
        /// Every member delegates to this instance, so subclasses that override one operation still
        /// get the wrapped behaviour for all the others.
        /// </summary>
        private readonly IBlobStorage<TBlobStorageFolders> inner;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="inner">The wrapped implementation</param>
        protected BlobStorageDecorator(IBlobStorage<TBlobStorageFolders> inner)
        {
            // Rejecting null here, before anything is assigned, means every forwarding method can
            // use the field without a check; a missing inner would otherwise surface only later,
            // as a NullReferenceException on the first call.
            this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        #endregion
        #region properties

        /// <summary>
        /// Get the name of the storage.
        /// </summary>
        public virtual string Name
        {
            get { return this.inner.Name; }
        }

        /// <summary>
        /// Gets the maximum segment size for segmented uploads.
        /// </summary>
        public virtual int SegmentLength
        {
            // Overrides that split data into segments should read this property rather than the
            // inner one, so that a subclass changing the limit is respected by its own upload
            // logic.
            get { return inner.SegmentLength; }
        }

        #endregion

        #region methods

        #region info

        /// <summary>
        /// Gets information on a blob.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="BlobInfo"/> defining the uri for the blob.</returns>
        public virtual Task<BlobInfo> GetBlobInfoAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.GetBlobInfoAsync(folder, blobName);
        }

        /// <summary>
        /// Gets information on a blob.
        /// </summary>
        /// <param name="blobBasicInfo">The blob basic info, containning all the parameters needed to retrieve the blob information.</param>
        /// <returns>Returns a <see cref="BlobInfo"/> defining the uri for the blob.</returns>
        public virtual Task<BlobInfo> GetBlobInfoAsync(BlobBasicInfo blobBasicInfo)
        {
            return inner.GetBlobInfoAsync(blobBasicInfo);
        }

        /// <summary>
        /// Checks if a blob exists.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="bool"/>.</returns>
        public virtual Task<bool> ExistsAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.ExistsAsync(folder, blobName);
        }

        #endregion
        #region stream API

        /// <summary>
        /// Opens a read stream towards an existing blob. 
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Stream"/>.</returns>
        /// <remarks>
        /// This method asserts the blob exists. Hence, an exception occurs if it does not. 
        /// It should be used in scenarios where a blob is expected to exist.
        /// </remarks>
        public virtual Task<Stream> OpenReadAsync(TBlobStorageFolders folder, string blobName)
        {
            // This and OpenReadIfExistsAsync differ only in how a missing blob is handled; an
            // override of one usually needs the matching override of the other to keep that
            // contract.
            return inner.OpenReadAsync(folder, blobName);
        }

        /// <summary>
        /// Opens a read stream towards a, possibly inexistent, blob. 
        /// If the blob does not exist, returns <see langword="null" />.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Stream"/>, or <see langword="null" />.</returns>
        /// <remarks>
        /// This method may return <see langword="null" />. It should only be used in
        /// scenarios where the existence of the blob when tested or opened  is uncertain.
        /// </remarks>
        public virtual Task<Stream> OpenReadIfExistsAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.OpenReadIfExistsAsync(folder, blobName);
        }

        /// <summary>
        /// Opens a new write stream towards a blob.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Stream"/>.</returns>
        public virtual Task<Stream> OpenWriteAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.OpenWriteAsync(folder, blobName);
        }

        #endregion
        #region management operations

        /// <summary>
        /// Copy a blob.
        /// </summary>
        /// <param name="sourceFolder">Logical folder where the source blob is stored.</param>
        /// <param name="sourceName">Name of the source blob.</param>
        /// <param name="destFolder">Logical folder where the destination blob must be stored.</param>
        /// <param name="destName">Name of the destination blob.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task CopyAsync(TBlobStorageFolders sourceFolder, string sourceName, TBlobStorageFolders destFolder, string destName)
        {
            return inner.CopyAsync(sourceFolder, sourceName, destFolder, destName);
        }

        /// <summary>
        /// Move a blob.
        /// </summary>
        /// <param name="sourceFolder">Logical folder where the source blob is stored.</param>
        /// <param name="sourceName">Name of the source blob.</param>
        /// <param name="destFolder">Logical folder where the destination blob must be stored.</param>
        /// <param name="destName">Name of the destination blob.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task MoveAsync(TBlobStorageFolders sourceFolder, string sourceName, TBlobStorageFolders destFolder, string destName)
        {
            // Forwarded as a single call, so whether a move is atomic or a copy followed by a
            // delete is decided by the inner storage, not here.
            return inner.MoveAsync( sourceFolder, sourceName, destFolder, destName);
        }

        /// <summary>
        /// Delete a blob. Fails if the blob does not exist.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task DeleteAsync(TBlobStorageFolders folder, string blobName)
        {
            // Kept separate from DeleteIfExistsAsync, so that a missing blob raises here and is
            // ignored there, as each summary states.
            return inner.DeleteAsync(folder, blobName);
        }

        /// <summary>
        /// Deletes a blob. Does not fail if the blob does not exist.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task DeleteIfExistsAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.DeleteIfExistsAsync(folder, blobName);
        }

        #endregion
        #region byte[] API 

        /// <summary>
        /// Get the content of a blob as a byte[].
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="byte"/>[]&gt;.</returns>
        /// <remarks>
        /// This method asserts the blob exists. Hence, an exception occurs if it does not. 
        /// It should be used in scenarios where a blob is expected to exist.
        /// </remarks> 
        public virtual Task<byte[]> GetAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.GetAsync(folder, blobName);
        }

        /// <summary>
        /// Get the content of a blob as a byte[], if it exists.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="byte"/>[]&gt;.</returns>
        /// <remarks>
        /// This method may return <see langword="null" />. It should only be used in
        /// scenarios where the existence of the blob when tested or opened is uncertain.
        /// </remarks> 
        public virtual Task<byte[]> GetIfExistsAsync(TBlobStorageFolders folder, string blobName)
        {
            // May complete with null when the blob is absent; overrides that post-process the
            // content must handle that case.
            return inner.GetIfExistsAsync(folder, blobName);
        }

        /// <summary>
        /// Write the content of a stream to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="stream">The stream to send to the blob.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task PutAsync(TBlobStorageFolders folder, string blobName, Stream stream)
        {
            return inner.PutAsync(folder, blobName, stream);
        }

        /// <summary>
        /// Write the content of a byte[] to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="content">The content to write to the blob.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        public virtual Task PutAsync(TBlobStorageFolders folder, string blobName, byte[] content)
        {
            return inner.PutAsync(folder, blobName, content);
        }

        #endregion
        #region digests

        /// <summary>
        /// Write the content of a stream to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="stream">The stream to send to the blob.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="BlobInfo"/>&gt;. 
        /// The blob info contains the sha256 digest of the content.</returns>
        public virtual Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream)
        {
            // Overloads without an algorithm are forwarded as they are, not routed through the
            // algorithm overload, so overriding only one overload leaves the others unchanged.
            return inner.PutAndComputeDigestAsync(folder, blobName, stream);
        }

        /// <summary>
        /// Write the content of a stream to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="stream">The stream to send to the blob.</param>
        /// <param name="digestAlgorithm">The digest algorithm used to compute the blob hash.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="BlobInfo"/>&gt;. 
        /// The blob info contains the digest of the content.</returns>
        public virtual Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, Stream stream, HashAlgorithmName digestAlgorithm)
        {
            return inner.PutAndComputeDigestAsync(folder, blobName, stream, digestAlgorithm);
        }

        /// <summary>
        /// Write the content of a byte[] to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="content">The content to write to the blob.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="BlobInfo"/>&gt;. 
        /// The blob info contains the sha256 digest of the content.</returns>
        public virtual Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content)
        {
            return inner.PutAndComputeDigestAsync(folder, blobName, content);
        }

        /// <summary>
        /// Write the content of a byte[] to a blob-
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <param name="content">The content to write to the blob.</param>
        /// <param name="digestAlgorithm">The digest algorithm used to compute the blob hash.</param>
        /// <returns>Returns a <see cref="Task"/>&lt;<see cref="BlobInfo"/>&gt;. 
        /// The blob info contains the digest of the content.</returns>
        public virtual Task<BlobInfo> PutAndComputeDigestAsync(TBlobStorageFolders folder, string blobName, byte[] content, HashAlgorithmName digestAlgorithm)
        {
            return inner.PutAndComputeDigestAsync(folder, blobName, content,digestAlgorithm);
        }

        #endregion
        #region list

        /// <summary>
        /// Lists all the blobs in a folder.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <returns>A <see cref="List{T}"/> of <see cref="BlobBasicInfo"/>.</returns>
        public virtual Task<List<BlobBasicInfo>> ListFolderAsync(TBlobStorageFolders folder)
        {
            return inner.ListFolderAsync(folder);
        }

        #endregion 
        #region segments

        /// <summary> 
        /// Start a segmented upload to a blob.
        /// </summary>
        /// <param name="folder">Logical folder where blob is stored.</param>
        /// <param name="blobName">Name of the blob relative to the folder.</param>
        /// <returns>A <see cref="Task"/> with a ticket that shall be used in all other related calls.</returns>
        /// <remarks>
        /// Segmented upload help sending large blobs by blocks, so that large blobs don't need to be 
        /// entirely loaded in-memory. 
        /// </remarks>
        public virtual Task<string> StartSegmentedUploadAsync(TBlobStorageFolders folder, string blobName)
        {
            return inner.StartSegmentedUploadAsync(folder, blobName);
        }

        /// <summary>
        /// Upload a segment of the blob. 
        /// </summary>
        /// <param name="ticket">The ticket from <see cref="StartSegmentedUploadAsync"/>.</param>
        /// <param name="segmentNumber">The segment number, must be > 0.</param>
        /// <param name="segmentStream">The segment data.</param>
        /// <param name="segmentMD5">The segment MD5.</param>
        /// <returns>Returns a <see cref="Task"/>. In particular, when using the Azure Blob Storage, the id 
        /// of the segment.</returns>
        /// <remarks> 
        /// The implementation may verify later that all segments are effectively uploaded to the server,
        /// by sending their checksums to the server.
        /// </remarks>
        public virtual Task<string> UploadSegmentAsync(string ticket, int segmentNumber, Stream segmentStream, byte[] segmentMD5)
        {
            // The segment number, stream and MD5 pass through untouched, so the rule that the
            // number must be greater than zero is left to the wrapped implementation; an override
            // that renumbers segments must keep it.
            return inner.UploadSegmentAsync( ticket, segmentNumber, segmentStream, segmentMD5);
        }

        /// <summary>
        /// Ends a segmented upload for a blob.
        /// </summary>
        /// <param name="ticket">The ticket from <see cref="StartSegmentedUploadAsync"/>.</param>
        /// <param name="segmentCount">The total number of segments uploaded.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        /// <remarks>
        /// The implementation may verify later that all segments are effectively uploaded to the server,
        /// by verifying their checksums against the segmentCount number.
        /// 
        /// While succesful, the blob shall be found in the repository with the specified blobName.
        /// </remarks>
        public virtual Task CompleteSegmentedUploadAsync(string ticket, int segmentCount)
        {
            // A subclass overriding the upload methods should override both completion overloads
            // and the start method together, because the ticket is produced and consumed by the
            // same inner instance.
            return inner.CompleteSegmentedUploadAsync(ticket, segmentCount);
        }

        /// <summary>
        /// Ends a segmented upload for a blob.
        /// </summary>
        /// <param name="ticket">The ticket from <see cref="StartSegmentedUploadAsync"/>.</param>
        /// <param name="segmentIds">The segment ids from <see cref="UploadSegmentAsync"/>.</param>
        /// <returns>Returns a <see cref="Task"/>.</returns>
        /// <remarks>
        /// Only the Azure implementation uses the segmentIds.
        /// 
        /// While succesful, the blob shall be found in the repository with the specified blobName.
        /// </remarks>
        public virtual Task CompleteSegmentedUploadAsync(string ticket, IEnumerable<string> segmentIds)
        {
            // The returned ids from UploadSegmentAsync must reach this overload unchanged and in
            // upload order, so an override should not filter or reorder them.
            return inner.CompleteSegmentedUploadAsync(ticket, segmentIds);
        }


        /// <summary>
        /// Gets basic information relative to a segmented upload.
        /// </summary>
        /// <param name="ticket">The ticket from <see cref="StartSegmentedUploadAsync"/>.</param>
        /// <returns>Returns a <see cref="Task"/> with the folder and the blob name.</returns>
        public virtual Task<(string folder, string blobName)> GetSegmentedUploadInfoAsync(string ticket)
        {
            // The tuple comes straight from the inner storage, so the folder is a string here
            // rather than a TBlobStorageFolders value.
            return inner.GetSegmentedUploadInfoAsync(ticket);
        }
        #endregion 
        #endregion
    }
}
