using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Represents errors that occurred in the visual representation of the signature.
    /// </summary>
    public class InvalidVisualRepresentationException : InvalidParameterException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidVisualRepresentationException"/> class with a specified error message
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if
        /// no inner exception is specified.
        /// </param>
        public InvalidVisualRepresentationException(string message, Exception innerException) : base (message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidVisualRepresentationException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidVisualRepresentationException(string message) : base(message) {
        }
    }
}
