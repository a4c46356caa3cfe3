/*
 * Defines the exception for a PDF signature validation error, created with a message and
 * optionally its cause.
 */
using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Exception thrown when a validation error is found in the PDF signature.
    /// </summary>
    public class InvalidPdfException : Exception
    {
        /// <summary>
        /// Constructor with message.
        /// </summary>
        public InvalidPdfException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException alongside the message.
        /// </summary>
        public InvalidPdfException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
