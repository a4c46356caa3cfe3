using System;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Request to issue a certificate.
    /// </summary>
    public class IssueSoftwareCertificateRequest
    {
        /// <summary>
        /// The unique identifier of the order to issue a certificate for.
        /// </summary>
        [RequiredNonDefault]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Password for protecting the .pfx file if requested and decrypting this private key if requested.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The key size for the issued certificate (if not already set in the order).
        /// </summary>
        public int? KeySize { get; set; }
    }
}
