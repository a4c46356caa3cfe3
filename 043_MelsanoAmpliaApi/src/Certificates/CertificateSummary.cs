namespace Melsano.Amplia.Api.Certificates
{
    using System;

    /// <summary>
    /// Summary of an issued certificate without its content or names. DateRevoked is null while the
    /// certificate is not revoked, so check HasValue rather than comparing dates. DateEffective may
    /// differ from DateIssued when activation happens later. RepositoryId is marked obsolete;
    /// setting or reading it produces compiler warnings, so new callers should avoid it.
    /// </summary>
    public class CertificateSummary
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
        /// The value specifies whether the certificate requires approval before issuing. 
        /// </summary>
        public bool IsPendingApproval { get; set; }

        /// <summary>
        /// Certificate repository id containing details about certificate issuing (ICPEdu)
        /// </summary>
        [Obsolete]
        public Guid RepositoryId { get; set; }
    }
}
