using System;
using System.Collections.Generic;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Full managed certificate view, with the lock state of each separate credential.
    /// </summary>
    public class ManagedCertificateModel : ManagedCertificateSummary
    {
        /// <summary>
        /// A non-numeric value means SMS authentication is disabled.
        /// </summary>
        public string SmsAuthenticationNumber { get; set; }
        public CertificateInfo2 Certificate { get; set; }
        /// <summary>
        /// Certificate bytes, with parsed details in Certificate.
        /// </summary>
        public byte[] CertificateContent { get; set; }
        /// <summary>
        /// PIN, PUK and SMS each lock independently of the others.
        /// </summary>
        public AuthenticationLockStateModel PinLockState { get; set; }
        public AuthenticationLockStateModel PukLockState { get; set; }
        public AuthenticationLockStateModel SmsLockState { get; set; }
        public List<ManagedCertificateMetadata> Metadata { get; set; }
        /// <summary>
        /// Filled when SMS authentication is disabled.
        /// </summary>
        public string CertificateDownloadUrl { get; set; }

        /// <summary>
        /// The key stays referenced by Id and name even after deletion; see IsKeyDeleted.
        /// </summary>
        public Guid KeyId { get; set; }
        public string KeyName { get; set; }

        /// <summary>
        /// Returns true if the associated Key has been deleted, and is now unavailable for use in cryptographic operations.
        /// </summary>
        /// <remarks>Returns false if the associated key still exists.</remarks>
        public bool IsKeyDeleted { get; set; }
    }

    /// <summary>
    /// Summary used in managed certificate lists.
    /// </summary>
    public class ManagedCertificateSummary
    {
        /// <summary>
        /// Id is the internal identifier; OrderNumber is the human-readable one.
        /// </summary>
        public Guid Id { get; set; }
        public string OrderNumber { get; set; }
        public string CertificateType { get; set; }
        public string SubjectIdentifier { get; set; }
        public string SubjectDisplayName { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public Guid SubscriptionId { get; set; }
    }
}
