/*
 * Links one user to a sign rule and records that signer's outcome: signature details, evidence
 * references, refusal, and per-signer e-mail and phone. Enum and date values are exposed through
 * [NotMapped] typed properties whose Code and Utc companions are the stored columns, so setting
 * either side updates the other. HasRefused and IsElectronic are derived on read, not stored.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static Spa.Engine.EnumEncoding;

public class SignRuleUser : IHasContactOverride
{
    public Guid Id { get; set; }

    [MaxLength(100)]
    public string SignatureFieldName { get; set; }

    /// <summary>
    /// E-mail of the operator acting for the user, if any.
    /// </summary>
    [MaxLength(200)]
    public string? OperatorEmail { get; set; }

    public bool IdentifierNotInformed { get; set; }

    [NotMapped]
    public bool IsElectronic => ElectronicSignatureType.HasValue;

    [NotMapped]
    public ElectronicSignatureTypes? ElectronicSignatureType { get; set; }

    /// <summary>
    /// Only null clears the type here; an empty string is passed on to GetValue, whereas SignRule's
    /// code setters treat an empty string as null.
    /// </summary>
    [MaxLength(3)]
    public string ElectronicSignatureTypeCode
    {
        get { return ElectronicSignatureType != null ? GetCode(ElectronicSignatureType.Value) : null; }
        set { ElectronicSignatureType = value != null ? GetValue<ElectronicSignatureTypes>(value) : null; }
    }

    [MaxLength(44)]
    public string SigningCertificateThumbprint { get; set; }

    [MaxLength(44)]
    public string SignatureHash { get; set; }

    public bool SignedViaTelrivik { get; set; }

    [NotMapped]
    public DateTimeOffset? SignatureDate { get; set; }

    /// <summary>
    /// The column holds the instant in UTC: 10:00 +02:00 is stored as 08:00 and reads back as 08:00
    /// +00:00, so the offset is lost. A DateTime of Local kind makes the DateTimeOffset constructor
    /// throw unless the local offset is zero.
    /// </summary>
    public DateTime? SignatureDateUtc
    {
        get { return SignatureDate?.UtcDateTime; }
        set { SignatureDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    /// <summary>
    /// OBSOLETE as of 2023-05-04. Flow action specific notarization removed.
    /// </summary>
    [NotMapped]
    [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", error: true)]
    public NotarizationStatus? NotarizationStatus { get; set; }

    /// <summary>
    /// OBSOLETE as of 2023-05-04. Flow action specific notarization removed.
    /// </summary>
    [MaxLength(3)]
    [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", error: true)]
    public string NotarizationStatusCode
    {
        get { return NotarizationStatus.HasValue ? GetCode(NotarizationStatus.Value) : null; }
        set { NotarizationStatus = value != null ? GetValue<NotarizationStatus>(value) : null; }
    }

    /// <summary>
    /// OBSOLETE as of 2023-05-04. Flow action specific notarization removed.
    /// </summary>
    [NotMapped]
    [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", error: true)]
    public DateTimeOffset? NotarizationDate { get; set; }

    /// <summary>
    /// OBSOLETE as of 2023-05-04. Flow action specific notarization removed.
    /// </summary>
    [Obsolete("Flow action specific notarization deprecated as of 2023-05-04", error: true)]
    public DateTime? NotarizationDateUtc
    {
        get { return NotarizationDate?.UtcDateTime; }
        set { NotarizationDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [MaxLength(250)]
    public string NotarizationDescription { get; set; }

    public string EvidencesStorageId { get; set; }

    /// <summary>
    /// 44 characters is exactly the Base64 length of a 32-byte SHA-256 digest: ceil(32 / 3) × 4 =
    /// 44.
    /// </summary>
    [MaxLength(44)]
    public string EvidencesSha256 { get; set; }

    /// <summary>
    /// Contact values kept on this row itself, separate from the linked User's data.
    /// </summary>
    [MaxLength(200)]
    public string EmailAddress { get; set; }

    [MaxLength(25)]
    public string Phone { get; set; }

    public Guid UserId { get; set; }

    public User User { get; set; }

    public Guid SignRuleId { get; set; }

    public SignRule SignRule { get; set; }

    [NotMapped]
    public DateTimeOffset? RefusalDate { get; set; }

    /// <summary>
    /// Stored like SignatureDateUtc; a non-null value alone makes HasRefused true, whether or not
    /// RefusalReason is set.
    /// </summary>
    public DateTime? RefusalDateUtc
    {
        get { return RefusalDate?.UtcDateTime; }
        set { RefusalDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
    }

    [NotMapped]
    public bool HasRefused => RefusalDate.HasValue;

    [MaxLength(500)]
    public string RefusalReason { get; set; }

    [NotMapped]
    public IdentifierTypes? IdentifierType { get; set; }

    /// <summary>
    /// Only null clears the type; SignRule.GetIdentifierTypeForUser reads the resulting
    /// IdentifierType.
    /// </summary>
    [MaxLength(3)]
    public string IdentifierTypeCode
    {
        get { return IdentifierType is null ? null : GetCode(IdentifierType.Value); }
        set { IdentifierType = value is null ? null : GetValue<IdentifierTypes>(value); }
    }
}
