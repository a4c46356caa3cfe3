using System;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api.Certificates
{
    /// <summary>
    /// Request to issue a certificate.
    /// </summary>
    public class IssueCertificateRequest
    {
        /// <summary>
        /// The unique identifier of the order to issue a certificate for.
        /// </summary>
        [RequiredNonDefault]
        public Guid OrderId { get; set; }

        /// <summary>
        /// The PKCS#10 CSR.
        /// </summary>
        public string Csr { get; set; }
        
        /// <summary>
        /// Field for informing the key media on which key pair has been generated. If not provided, Amplia already assumes that the key pair has been generated on FileStorage.
        /// </summary>
        public KeyMedia? KeyMedia { get; set; }

        /// <summary>
        /// For live key orders, the public key id of the key pair.
        /// </summary>
        public Guid? KeyId { get; set; }
    }
}
