using System;

namespace Melsano.Pki.Exceptions
{
    /// <summary>
    /// Derives from InvalidOperationException, so existing handlers for that type also catch this
    /// one.
    /// </summary>
    public class InvalidArchiveOperationException : InvalidOperationException
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArchiveOperationException"/>.
        /// </summary>
        public InvalidArchiveOperationException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidArchiveOperationException"/>.
        /// </summary>
        public InvalidArchiveOperationException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
