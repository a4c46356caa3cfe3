using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// The order number and issue secret together unlock the ceremony.
    /// </summary>
    public class StartIssueManagedCertificateRequest
    {
        /// <summary>
        /// The order's number (a human readable id).
        /// </summary>
        [Required]
        public string OrderNumber { get; set; }

        /// <summary>
        /// A ceremony secret shared with the user for him to prove identity.
        /// </summary>
        [Required]
        public string IssueSecret { get; set; }

        /// <summary>
        /// <para>An optional secret informed by the user prior to starting the ceremony that acts as a proof of identity too.</para>
        /// <para>If the order was not created with an AdditionalSecretModifier model, or if the model wasn't configured to
        /// support the caller creation type (all for API, Manual+ or SelfService), then this parameter will be ignored.</para>
        /// </summary>
        public string AdditionalIssueSecret { get; set; }
    }

    /// <summary>
    /// Result of the first ceremony step; the subject and policy fields are meaningful only when
    /// Success is true.
    /// </summary>
    public class StartIssueManagedCertificateResponse
    {
        /// <summary>
        /// Tells whether the order was successfully located and can proceed with the ceremony.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Set only when Success is false.
        /// </summary>
        public StartIssueManagedCertificateFailures? Failure { get; set; }

        /// <summary>
        /// If true, the order cannot continue the ceremony. If false, the secrets are wrong and the caller
        /// may retry a new attempt.
        /// </summary>
        public bool IsOrderLocked { get; set; }

        /// <summary>
        /// Present when IsOrderLocked is true.
        /// Indicates for how long the Order will block calls to create a certificate in this ceremony.
        /// </summary>
        public long? OrderUnlocksIn { get; set; }

        /// <summary>
        /// The type of the certificate that will be issued if successful.
        /// </summary>
        public string CertificateType { get; set; }

        /// <summary>
        /// The organization or person who owns the certificate that will be issued.
        /// </summary>
        public string SubjectIdentifier { get; set; }

        /// <summary>
        /// <para>
        /// The name of the organization or person who owns the certificate that will be issued.
        /// </para>
        /// <para>
        /// It is not meant to uniquely identify an organization or user and may be duplicated.
        /// </para>
        /// </summary>
        public string SubjectDisplayName { get; set; }

        /// <summary>
        /// The email address of the organization or person who owns the certificate that will be issued, may be <c>null</c>.
        /// </summary>
        public string SubjectEmailAddress { get; set; }

        /// <summary>
        /// Tags that will be attached to the issued certificate.
        /// </summary>
        public List<ManagedCertificateMetadata> Metadata { get; set; }

        /// <summary>
        /// The Pin policy from the subscription associated with the Order.
        /// </summary>
        public PasswordPolicyModel PinPolicy { get; set; }

        /// <summary>
        /// The Puk policy from the subscription associated with the Order.
        /// </summary>
        public PasswordPolicyModel PukPolicy { get; set; }
    }
}
