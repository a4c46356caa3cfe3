using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Exception thrown when an invalid CSR is found.
    /// </summary>
    public class InvalidCsrException : Exception
    {
        /// <summary>
        /// Constructor with message.
        /// </summary>
        public InvalidCsrException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor with message and inner exceptions
        /// </summary>
        public InvalidCsrException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
