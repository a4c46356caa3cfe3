using System;

namespace Melsano.WebPkiApp
{
    /// <summary>
    /// Raised for unusable scanned QR codes; WrongFeature marks a request for an unsupported
    /// feature.
    /// </summary>
    public class QRCodeException : Exception
    {
        /// <summary>
        /// Stays false unless set; the constructor taking an inner exception leaves it false.
        /// </summary>
        public bool WrongFeature { get; set; }

        /// <summary>
        /// Initializes a new QRCodeException
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="wrongFeature">Value for <see cref="WrongFeature"/></param>
        public QRCodeException(string message, bool wrongFeature = false) : base(message)
        {
            this.WrongFeature = wrongFeature;
        }

        /// <summary>
        /// Constructs a new QRCodeException
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="innerException">The exception that is the cause of the current exception</param>
        public QRCodeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
