namespace Melsano.Amplia.Api.Certificates
{
    using System;

    /// <summary>
    /// Second version of the certificate summary. Unlike CertificateSummary it carries KeyId, IsCA,
    /// Kind and Format, and drops RepositoryId. KeyId is nullable because not every certificate has
    /// a key tracked by the service. Format is null when the certificate file is not persisted by
    /// the service. DateRevoked is null while the certificate is not revoked. Deriving types add
    /// content and parameters, so new summary fields here appear in every certificate model built
    /// on it.
    /// </summary>
    public class CertificateSummary2
    {
        /// <summary>
        /// Unique Identifier of the certificate
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Unique identifier of the subscription on which this certificate is being issued under
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// Unique identifier of the CA which has issued the certificate
        /// </summary>
        public Guid CAId { get; set; }

        /// <summary>
        /// Identifier of the certificate's key
        /// </summary>
        public Guid? KeyId { get; set; }

        /// <summary>
        /// Date and time of certificate's issuance
        /// </summary>
        public DateTimeOffset DateIssued { get; set; }

        /// <summary>
        /// Date and time when the certificate has been effectively issued (markted as active on AMPLIA)
        /// </summary>
        public DateTimeOffset DateEffective { get; set; }

        /// <summary>
        /// Date and time of expiration of the certificate's expiration
        /// </summary>
        public DateTimeOffset DateExpires { get; set; }

        /// <summary>
        /// Date and time of the certificate's revocation
        /// </summary>
        public DateTimeOffset? DateRevoked { get; set; }

        /// <summary>
        /// User readable string representing the certificate. Usually is an email address
        /// or the certificate's subject name.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Display name of the certificate's subject
        /// </summary>
        public string SubjectDisplayName { get; set; }

        /// <summary>
        /// Unique serial number of the certificate. Is expressed as an hexadecimal string encapsulated
        /// on RFC 3339
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// True if this certificate is for a CA.
        /// </summary>
        public bool IsCA { get; set; }

        /// <summary>
        /// Certificate type or kind.
        /// </summary>
        public CertificateKinds Kind { get; set; }

        /// <summary>
        /// The file format of the certificate, if persisted and stored by Amplia.
        /// </summary>
        public CertificateFormats? Format { get; set; }

        /// <summary>
        /// The value specifies whether the certificate requires approval before issuing. 
        /// </summary>
        public bool IsPendingApproval { get; set; }
    }
}
