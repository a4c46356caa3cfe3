/*
 * Current state of the instance signature certificate: its source, identity and nullable validity
 * fields, days to expiry with an expired flag and warning level, key entry count, last
 * replacement, electronic signature mode and its source, timestamper flag and notification
 * recipients.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.Certificates;

public class InstanceSignatureCertificateStatusModel
{
    public InstanceSignatureCertificateStatusModel()
    {
    }

    public InstanceSignatureCertificateSources Source { get; set; }
    public bool IsManaged { get; set; }
    public string SubjectDisplayName { get; set; }
    public string IssuerDisplayName { get; set; }
    public string SerialNumber { get; set; }
    public string ThumbprintSha256 { get; set; }
    /// <summary>
    /// Nullable here, unlike in the info and details models, where the validity dates always hold a
    /// value.
    /// </summary>
    public DateTimeOffset? ValidityStart { get; set; }
    public DateTimeOffset? ValidityEnd { get; set; }
    public int? DaysUntilExpiration { get; set; }
    public bool IsExpired { get; set; }
    public InstanceSignatureCertificateWarningLevels WarningLevel { get; set; }
    public int KeyEntryCount { get; set; }
    public bool ConfigurationCertificateIgnored { get; set; }
    public string PublicPartBase64 { get; set; }
    public DateTimeOffset? LastReplacementDate { get; set; }
    public string LastReplacedByName { get; set; }
    public bool PasswordCannotBeDecrypted { get; set; }
    public int? PropagationDelayInSeconds { get; set; }
    public ElectronicSignatureModes ElectronicSignatureMode { get; set; }
    public ElectronicSignatureModeSources ElectronicSignatureModeSource { get; set; }
    public bool IsTimestamperEnabled { get; set; }
    /// <summary>
    /// Unlike PaymentGatewaySettingsModel, no constructor creates this list, so it can be null.
    /// </summary>
    public List<string> NotificationRecipients { get; set; }
}
