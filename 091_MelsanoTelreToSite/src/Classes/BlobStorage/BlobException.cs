using System;
using System.Web;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    /// <summary>
    /// Base class for blob storage exceptions.
    /// </summary>
    public class BlobStorageException : Exception {
        /// <summary>
        /// The ID of the blob that caused the exception.
        /// </summary>
        public Guid BlobId { get; private set; }

        /// <summary>
        /// Creates a BlobStorageException object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="message">A message describing the exception.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public BlobStorageException(Guid blobId, string message, Exception innerException = null) : base(message, innerException) {
            // Kept so handlers can tell which blob failed without parsing the message.
            this.BlobId = blobId;
        }
    }

    /// <summary>
    /// Exception raised when trying to read a blob that does not exist.
    /// </summary>
    public class BlobNotFoundException : BlobStorageException {
        /// <summary>
        /// Creates a BlobNotFoundException object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public BlobNotFoundException(Guid blobId, Exception innerException = null) : base(blobId, formatMessage(blobId), innerException) { }

        /// <summary>
        /// Used in the base constructor call, so it has to be static.
        /// </summary>
        private static string formatMessage(Guid blobId) {
            return $"Blob {blobId} was not found";
        }
    }

    /// <summary>
    /// Exception raised when trying to upload a blob using an invalid ticket.
    /// </summary>
    public class InvalidBlobUploadTicketException : BlobStorageException {
        /// <summary>
        /// Creates an InvalidBlobUploadTicket object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="ticket">The invalid upload ticket.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public InvalidBlobUploadTicketException(Guid blobId, string ticket, Exception innerException = null) : base(blobId, formatMessage(blobId, ticket), innerException) { }

        /// <summary>
        /// The ticket is put into the message as given, including null or empty.
        /// </summary>
        private static string formatMessage(Guid blobId, string ticket) {
            return $"An upload with ticket {ticket} was not started for blob {blobId}";
        }
    }

    /// <summary>
    /// Exception raised when a blob checksum (MD5 digest) verification fails.
    /// </summary>
    public class BlobCorruptedException : BlobStorageException {
        /// <summary>
        /// Creates a BlobCorruptedException object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public BlobCorruptedException(Guid blobId, Exception innerException = null) : base(blobId, formatMessage(blobId), innerException) { }

        private static string formatMessage(Guid blobId) {
            return $"The blob {blobId} did not match the MD5 digest given";
        }
    }

    /// <summary>
    /// Exception raised when a blob part checksum (MD5 digest) verification fails.
    /// </summary>
    public class BlobPartCorruptedException : BlobStorageException {
        /// <summary>
        /// The part number of the blob part that caused the exception.
        /// </summary>
        public int PartNumber { get; private set; }
        /// <summary>
        /// Creates a BlobPartCorruptedException object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="partNumber">The part number of the blob part that caused the exception.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public BlobPartCorruptedException(Guid blobId, int partNumber, Exception innerException = null) : base(blobId, formatMessage(blobId, partNumber), innerException) {
            // Part number is kept separately so a client can resend just that part.
            PartNumber = partNumber;
        }

        private static string formatMessage(Guid blobId, int partNumber) {
            return $"The received content for blob {blobId} part {partNumber} did not match the MD5 digest given";
        }
    }

    /// <summary>
    /// Exception raised when requesting a blob part that does not exist.
    /// </summary>
    public class BlobPartNotFoundException : BlobStorageException {
        /// <summary>
        /// The part number of the blob part that caused the exception.
        /// </summary>
        public int PartNumber { get; private set; }

        /// <summary>
        /// Creates a BlobPartNotFoundException object.
        /// </summary>
        /// <param name="blobId">The id of the blob that caused the exception.</param>
        /// <param name="partNumber">The part number of the blob part that caused the exception.</param>
        /// <param name="innerException">An exception that caused the current exception.</param>
        public BlobPartNotFoundException(Guid blobId, int partNumber, Exception innerException = null) : base(blobId, formatMessage(blobId, partNumber), innerException) {
            // Raised when ending a multipart upload with a part that was never uploaded.
            PartNumber = partNumber;
        }

        private static string formatMessage(Guid blobId, int partNumber) {
            return $"The blob {blobId} part {partNumber} was not found";
        }
    }
}
