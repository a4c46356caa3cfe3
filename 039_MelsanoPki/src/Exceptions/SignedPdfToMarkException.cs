using System;

namespace Melsano.Pki.Exceptions
{
    /// <summary>
    /// Only a message constructor exists, so there is no way to attach an inner exception.
    /// </summary>
    public class SignedPdfToMarkException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignedPdfToMarkException"/>.
        /// </summary>
        public SignedPdfToMarkException(string message) : base(message) { }
    }
}
