/*
 * Defines the exception for a CAdES signature validation error, created with a message and
 * optionally an underlying cause.
 */
using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Exception thrown when a validation error is found in the CAdES signature.
    /// </summary>
    public class InvalidCadesSignatureException : Exception
    {
        /// <summary>
        /// Constructor with message.
        /// </summary>
        public InvalidCadesSignatureException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the lower-level failure as InnerException, so callers can see what caused the
        /// validation error.
        /// </summary>
        public InvalidCadesSignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
