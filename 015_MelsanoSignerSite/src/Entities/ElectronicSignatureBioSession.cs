/*
 * Records one biometric session that a user runs for an electronic signature, tied to either a
 * flow action or a signature batch through nullable keys. Enum and date values live in unmapped
 * properties. The persisted columns are a string code and UTC DateTime wrappers, and their
 * accessors convert to and from the unmapped values on every read and write.
 */
using Melsano.TelreTo.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class ElectronicSignatureBioSession
{
    public Guid Id { get; set; }

    public Guid SessionId { get; set; }

    [NotMapped]
    public BioSessionTypes Type { get; set; }

    /// <summary>
    /// The stored column for Type: reading encodes the current enum through EnumEncoding, and
    /// writing decodes the code and overwrites Type, so the two never drift apart.
    /// </summary>
    [Required, MaxLength(8)]
    public string TypeCode
    {
        get => EnumEncoding.GetCode(Type);
        set => Type = EnumEncoding.GetValue<BioSessionTypes>(value);
    }

    public User User { get; set; }

    public Guid UserId { get; set; }

    public FlowAction FlowAction { get; set; }

    public Guid? FlowActionId { get; set; }

    public ElectronicSignatureBatch ElectronicSignatureBatch { get; set; }

    public Guid? ElectronicSignatureBatchId { get; set; }

    [NotMapped]
    public DateTimeOffset DateCreated { get; set; }

    public DateTime DateCreatedUtc
    {
        get => DateCreated.UtcDateTime;
        set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DateCompleted { get; set; }

    /// <summary>
    /// A missing completion time is stored as default DateTime instead of null. A null
    /// DateCompleted reads back as 0001-01-01, and writing that value sets DateCompleted to null
    /// again.
    /// </summary>
    public DateTime DateCompletedUtc
    {
        get => DateCompleted?.UtcDateTime ?? default;
        set => DateCompleted = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DateValidated { get; set; }

    /// <summary>
    /// Uses the same default-for-null round trip as DateCompletedUtc.
    /// </summary>
    public DateTime DateValidatedUtc
    {
        get => DateValidated?.UtcDateTime ?? default;
        set => DateValidated = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
    }

    public bool Success { get; set; }

    /// <summary>
    /// The document the session was started for.
    /// </summary>
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// Datavalid's reference of the session's face check, kept with the selfie evidences.
    /// </summary>
    [MaxLength(100)]
    public string DatavalidReferenceId { get; set; }
}
