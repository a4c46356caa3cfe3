using System;

namespace Melsano.Pki
{
    /// <summary>
    /// Exception thrown when an invalid issued certificate is found in a CA-sent response to a certificate issuing request.
    /// </summary>
    public class InvalidIssuedCertificateException : Exception
    {
        /// <summary>
        /// Constructor with message.
        /// </summary>
        public InvalidIssuedCertificateException(string message)
            : base(message)
        {
        }
    }
}
