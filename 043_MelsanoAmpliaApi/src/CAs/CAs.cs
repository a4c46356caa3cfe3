using Melsano.DataAnnotations;
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.CAs
{
    #region CA queries

    /// <summary>
    /// ICA summary
    /// </summary>
    public class CASummary
    {
        /// <summary>
        /// ICA ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Key ID
        /// </summary>
        public Guid KeyId { get; set; }

        /// <summary>
        /// Certificate ID
        /// </summary>
        /// <remarks>
        /// Must exist only if <see cref="IsActive"/> is <see langword="true" />.
        /// </remarks>
        public Guid? CertificateId { get; set; }

        /// <summary>
        /// Subscription ID
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// CA name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Subject name
        /// </summary>
        /// <remarks>
        /// Must exist only if <see cref="IsActive"/> is <see langword="true" />.
        /// </remarks>
        public string SubjectDisplayName { get; set; }

        /// <summary>
        /// <see langword="true" /> when the CA is active
        /// </summary>
        /// <remarks>
        /// Active CAs can issue certificate that authenticate and sign.
        /// </remarks>
        public bool IsActive { get; set; }

        /// <summary>
        /// <see langword="true" /> if the CA is closed for new issuance
        /// </summary>
        public bool IsFinal { get; set; }

        /// <summary>
        /// Determines if the provided key is used to hold the CA private key or if it holds attribute certificates signed by the CA
        /// </summary>
        public CertificateKinds Kind { get; set; }
    }


    /// <summary>
    /// ICA
    /// </summary>
    public class CAModel : CASummary
    {
        /// <summary>
        /// Certificate info (if configured)
        /// </summary>
        public CertificateInfo Certificate { get; set; }

        /// <summary>
        /// First certificate serial number  (optional)
        /// </summary>
        public int InitialCertificateNumber { get; set; }

        /// <summary>
        /// First CRL serial number (optional)
        /// </summary>
        public int InitialCrlNumber { get; set; }

        /// <summary>
        /// Minimum period between CRL updates in certificates for this ICA
        /// </summary>
        public TimeSpan CrlIssuePeriod { get; set; }

        /// <summary>
        /// Period of validity of the ICA's CRL
        /// </summary>
        public TimeSpan CrlIssueValidity { get; set; }

        /// <summary>
        /// Determines weather the CA can be deleted
        /// </summary>
        public bool CanDelete { get; set; }

        /// <summary>
        /// Number of certificates issued by this CA
        /// </summary>
        public int CertificatesIssued { get; set; }

        /// <summary>
        /// Number of CRLs issued by this CA
        /// </summary>
        public int CrlsIssued { get; set; }

        /// <summary>
        /// CA certificate file content
        /// </summary>
        public byte[] CertificateContent { get; set; }

        /// <summary>
        /// Configured certificate chain type for the CA
        /// </summary>
        public CertificateChainTypes CertificateChainType { get; set; }

        /// <summary>
        /// Optional URL with complete certificate chain download endpoint
        /// </summary>
        public string CertificateChainUrl { get; set; }

    }

    #endregion

    #region CA operations

    /// <summary>
    /// Request to create a CA based on an existing or new certificate
    /// </summary>
    public class CreateCARequest
    {
        /// <summary>
        /// Key id
        /// </summary>
        [RequiredNonDefault]
        public Guid KeyId { get; set; }

        /// <summary>
        /// CA name
        /// </summary>
        [Required]
        [RegularExpression(@"^[A-Za-z0-9\-]{1,50}$", ErrorMessage = "CA names can only contain letters, numbers or hyphens and must have from 1 to 50 characters")]
        public string Name { get; set; }

        /// <summary>
        /// Inform if the CA is a public key holder or hold attribuite certificates
        /// </summary>
        public CertificateKinds Kind { get; set; } = CertificateKinds.PublicKey;

        /// <summary>
        /// Existing certificate ID if it already exists
        /// </summary>
        public Guid? CertificateId { get; set; }

        /// <summary>
        /// External certificate
        /// </summary>
        public UploadModel ExternalCertificate { get; set; }

        /// <summary>
        /// Certificate of the CA
        /// </summary>
        [Obsolete("Use ExternalCertificate instead")]
        public byte[] CertificateContent { get; set; }
    }

    /// <summary>
    /// Request to create a CA based on an external certificate
    /// </summary>
    public class IssueRootCARequest
    {
        /// <summary>
        /// Key id
        /// </summary>
        [RequiredNonDefault]
        public Guid KeyId { get; set; }

        /// <summary>
        /// CA name
        /// </summary>
        [Required]
        [RegularExpression(@"^[A-Za-z0-9\-]{1,50}$", ErrorMessage = "CA names can only contain letters, numbers or hyphens and must have from 1 to 50 characters")]
        public string Name { get; set; }

        /// <summary>
        /// Inform if the CA is a public key holder or hold attribuite certificates
        /// </summary>
        public CertificateKinds Kind { get; set; } = CertificateKinds.PublicKey;

        /// <summary>
        /// Certificate details
        /// </summary>
        [Required]
        public CACertificateSpec Certificate { get; set; }

        /// <summary>
        /// Algorithm used to sign the certificate
        /// </summary>
        public DigestAlgorithms? DigestAlgorithm { get; set; }
    }

    /// <summary>
    /// Update parameters for a CA
    /// </summary>
    public class UpdateCARequest
    {
        /// <summary>
        /// New name for the CA (optional)
        /// </summary>
        [RegularExpression(@"^[A-Za-z0-9\-]{1,50}$", ErrorMessage = "CA names can only contain letters, numbers or hyphens and must have from 1 to 50 characters")]
        public string Name { get; set; }

        /// <summary>
        /// First certificate serial number (optional)
        /// </summary>
        public int? InitialCertificateNumber { get; set; }

        /// <summary>
        /// First CRL serial number (optional)
        /// </summary>
        public int? InitialCrlNumber { get; set; }

        /// <summary>
        /// Minimum period between CRL updates in certificates for this ICA (optional)
        /// </summary>
        /// <remarks>
        /// You can pass zero to allow CRL update after each certificate issuance.
        /// </remarks>
        public TimeSpan? CrlIssuePeriod { get; set; }

        /// <summary>
        /// Period of validity of the ICA's CRL (optional)
        /// </summary>
        /// <remarks>
        /// This value is used as an offset for the <see cref="CRLModel.NextUpdate" /> value.
        /// Must be a multiple of the number of ticks per day.
        /// </remarks>
        public TimeSpan? CrlIssueValidity { get; set; }

        /// <summary>
        /// Type of CA certificate chain to be configured (optional)
        /// </summary>
        public CertificateChainTypes? CertificateChainType { get; set; }

        /// <summary>
        /// List of CA certificates to be added asociated with the CA
        /// </summary>
        public List<UploadModel> CertificatesToAdd { get; set; }

        /// <summary>
        /// List of CA certificates to be deleted
        /// </summary>
        public List<Guid> CertificatesToDelete { get; set; }
    }

    /// <summary>
    /// Represents a response to a Get Certificate Chain request
    /// </summary>
    public class GetCertificateChainResponse
    {
        /// <summary>
        /// One or more CA certificates in the chain; Note: status will need to be obtained form each element in the chain since this is not provided here.
        /// </summary>
        public List<CertificateChainItemModel> CertificateChainItens { get; set; }
    }

    /// <summary>
    /// A Certificate Chain Item model
    /// </summary>
    public class CertificateChainItemModel
    {
        /// <summary>
        /// CA certificate ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Subject name
        /// </summary>
        public string SubjectName { get; set; }

        /// <summary>
        /// Url to retrieve CA certificate
        /// </summary>
        public string Url { get; set; }
    }


    /// <summary>
    /// CA status change request 
    /// </summary>
    public class CAActivationStateModel
    {
        /// <summary>
        /// If true, the CA will be in use.
        /// </summary>
        public bool IsActive { get; set; }
    }
    #endregion
}
