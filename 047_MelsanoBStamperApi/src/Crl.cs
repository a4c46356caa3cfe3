using System;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// A hashed revocation list, carrying the hash and raw bytes of HashContent.
    /// </summary>
    public class Crl : HashContent
    {
        /// <summary>
        /// The entity that issue the CRL
        /// </summary>
        public String Issuer { get; set; }
    }
}
