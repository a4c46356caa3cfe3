using System;

namespace Melsano.Pki
{
    /// <summary>
    /// A download from a URI (CRL, certificate, OCSP, TSL, timestamp) failed.
    /// </summary>
    public class PkiWebException : Exception
    {
        public PkiWebException(string message, Uri uri, Exception innerException) : base(message, innerException)
        {
            Uri = uri;
        }

        /// <summary>
        /// The URI of the failed download.
        /// </summary>
        public Uri Uri { get; private set; }
    }
}
