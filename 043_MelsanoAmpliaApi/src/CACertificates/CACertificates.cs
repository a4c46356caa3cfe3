using System;
using Melsano.Amplia.Api.Certificates;
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.Amplia.Api.CACertificates
{
    #region Internal and intermediate CA certificates

    /// <summary>
    /// Represents a CA certificate
    /// </summary>
    public class CACertificateModel : CACertificateSummary
    {
        /// <summary>
        /// Certificate info (only for certificates resulting from an issuance)
        /// </summary>
        public CertificateInfo Info { get; set; }

        /// <summary>
        /// Actual certificate data
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// <see langword="true" /> if the CA is closed for new issuance
        /// </summary>
        public bool IsFinal { get; set; }
    }

    /// <summary>
    /// Adds only the CA association to the inherited summary. It is null when the certificate is
    /// not linked to a CA.
    /// </summary>
    public class CACertificateSummary : CertificateSummary2
    {
        /// <summary>
        /// ID of the CA to which this certificate is associated; Only valid if this is a CA certificate
        /// </summary>
        public Guid? AssociatedCAId { get; set; }
    }


    /// <summary>
    /// Certificate issue request for an internal CA
    /// </summary>
    [AtLeastOneProperty(nameof(KeyId), nameof(Csr))]
    public class IssueCACertificateRequest
    {
        /// <summary>
        /// ID of the CA issuing the certificate
        /// </summary>
        [RequiredNonDefault]
        public Guid CAId { get; set; }

        /// <summary>
        /// Template and customizations for the issued certificate
        /// </summary>
        [Required]
        public CACertificateSpec Certificate { get; set; }

        /// <summary>
        /// ID of the key the certificate will certify 
        /// </summary>
        /// <remarks>
        /// One of <see cref="KeyId"/> or <see cref="Csr" /> must be informed.
        /// </remarks>
        public Guid? KeyId { get; set; }

        /// <summary>
        /// CSR containing the public key and proof of possession of the private key
        /// </summary>
        /// <remarks>
        /// One of <see cref="KeyId"/> or <see cref="Csr" /> must be informed.
        /// </remarks>
        public string Csr { get; set; }
    }

    #endregion
}
