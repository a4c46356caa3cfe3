using System;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Base class for all blob storage exceptions.
    /// </summary>
    public class BlobStorageException : Exception
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public BlobStorageException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// Exception indicating that a blob was not found.
    /// </summary>
    public class BlobNotFoundException : BlobStorageException
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public BlobNotFoundException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// Exception indicating that the upload session/ticket is invalid.
    /// </summary>
    public class BlobInvalidUploadTicketException : BlobStorageException
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public BlobInvalidUploadTicketException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
    /// <summary>
    /// Exception indicating that a blob is corrupted.
    /// </summary>
    public class BlobCorruptedSegmentException : BlobStorageException
    {
        /// <summary>
        /// Creates the exception.
        /// </summary>
        public BlobCorruptedSegmentException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
