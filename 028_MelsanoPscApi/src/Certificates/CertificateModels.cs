/*
 * Shapes the certificate data that is returned to callers. CertificateSummary holds a
 * certificate's ids, usage count, PIN/PUK version, subject, issuer, thumbprint, serial number,
 * validity dates and order data. CertificateModel extends it with paired users, the caller's OTP
 * client id and lock states, and CertificateLegacyModel extends it with a different pairing list.
 * The discovery types take client credentials plus a typed identifier. They return a status
 * together with either slots, each a Guid and subject name, or certificates, each an alias and
 * certificate string pair.
 */
using System;
using System.Collections.Generic;
using Melsano.Psc.Api.PairedUsers;

namespace Melsano.Psc.Api.Certificates
{
    /// <summary>
    /// A cloud certificate kept in Amplia, as the PSC lists it.
    /// </summary>
    public class CertificateSummary
    {
        public Guid Id { get; set; }
        public Guid ManagedCertificateId { get; set; }
        public int TotalUses { get; set; }
        public int PinPukVersion { get; set; }
        public string SubjectName { get; set; }
        public string SubjectIdentifier { get; set; }
        public string CertificateAuthority { get; set; }
        public string Thumbprint { get; set; }
        public string SerialNumber { get; set; }
        public DateTimeOffset? LastUsedDate { get; set; }
        public DateTimeOffset ValidityStartDate { get; set; }
        public DateTimeOffset ValidityEndDate { get; set; }
        public string OrderNumber { get; set; }
        public string CertificateType { get; set; }
    }

    /// <summary>
    /// A certificate with its pairings and the lock state of its credentials.
    /// </summary>
    public class CertificateModel : CertificateSummary
    {
        public List<PairedUserSummary> PairedUsers { get; set; }
        public Guid? YourOtpClientId { get; set; }
        public string PhoneHint { get; set; }
        /// <summary>
        /// Each lock flag has its own nullable unlock date, for example IsPinLocked with
        /// PinUnlocksOn, so the SMS, PIN and PUK locks are tracked separately.
        /// </summary>
        public bool IsSmsLocked { get; set; }
        public DateTimeOffset? SmsUnlocksOn { get; set; }
        public bool IsPinLocked { get; set; }
        public DateTimeOffset? PinUnlocksOn { get; set; }
        public bool IsPukLocked { get; set; }
        public DateTimeOffset? PukUnlocksOn { get; set; }
        /// <summary>
        /// These hex forms sit next to the Thumbprint and SerialNumber strings inherited from
        /// CertificateSummary.
        /// </summary>
        public string ThumbprintHex { get; set; }
        public string SerialNumberHex { get; set; }
        public bool IsKeyDeleted { get; set; }
    }

    /// <summary>
    /// The first version of the certificate model, kept for older apps.
    /// </summary>
    public class CertificateLegacyModel : CertificateSummary
    {
        /// <summary>
        /// This id is nullable like YourOtpClientId in CertificateModel. Its paired users are
        /// PairedUserModel entries rather than the PairedUserSummary used there.
        /// </summary>
        public Guid? OtpClientId { get; set; }
        public List<PairedUserModel> PairedUsers { get; set; }
        public bool IsKeyDeleted { get; set; }
    }

    public class CertificateSlots
    {
        public Guid Id { get; set; }
        public string SubjectName { get; set; }
    }

    /// <summary>
    /// A relying party looking up the certificates of a user by identifier.
    /// </summary>
    public class UserCertificatesDiscoveryData
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string Identifier { get; set; }
        public IdentifierTypes IdentifierType { get; set; }
    }

    public class UserCertificatesDiscoveryModel
    {
        public string Status { get; set; }
        public List<CertificateSlots> Slots { get; set; }
    }

    public class DiscoveredCertificateModel
    {
        public string Alias { get; set; }
        public string Certificate { get; set; }
    }

    public class CertificateDiscoveryModel
    {
        public string Status { get; set; }
        public List<DiscoveredCertificateModel> Certificates { get; set; }
    }
}
