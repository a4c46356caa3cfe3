/*
 * Stores an issued certificate: its identity fields, its usage counters, its pairings with devices
 * and users, and its notifications. Two string setters also maintain normalized copies, and the
 * normalized order number is the one the context indexes as unique. Each date is kept in memory as
 * a DateTimeOffset and persisted through a companion UTC DateTime property, whose setter treats
 * the stored value as offset zero.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site.Entities;

public class Certificate
{
    public Guid Id { get; set; }

    public Guid ManagedCertificateId { get; set; }

    public int TotalUses { get; set; }

    public int PinPukVersion { get; set; }

    [Required]
    [MaxLength(200)]
    public string SubjectName { get; set; }

    private string subjectIdentifier;
    [Required]
    [MaxLength(50)]
    public string SubjectIdentifier
    {
        get => subjectIdentifier;
        set
        {
            // Each assignment recomputes the normalized copy. Null stays null, and anything else
            // passes through EngineStringExtensions.DbNormalize.
            subjectIdentifier = value;
            NormalizedSubjectIdentifier = value is null
                ? null : EngineStringExtensions.DbNormalize(value);
        }
    }

    [MaxLength(50)]
    public string NormalizedSubjectIdentifier { get; private set; }

    [Required]
    [MaxLength(200)]
    public string CertificateType { get; set; }

    [Required]
    [MaxLength(200)]
    public string CertificateAuthority { get; set; }

    [Required]
    [MaxLength(44)]
    public string Thumbprint { get; set; }

    [Required]
    [MaxLength(50)]
    public string SerialNumber { get; set; }

    private string orderNumber;
    [Required]
    [MaxLength(20)]
    public string OrderNumber
    {
        get => orderNumber;
        set
        {
            // The same normalization as SubjectIdentifier applies here. The normalized value is
            // the one with a unique index.
            orderNumber = value;
            NormalizedOrderNumber = value is null
                ? null : EngineStringExtensions.DbNormalize(value);
        }
    }

    [MaxLength(20)]
    public string NormalizedOrderNumber { get; private set; }

    public List<PairedDevice> PairedDevices { get; set; }
    public List<PairedUser> PairedUsers { get; set; }

    public List<CertificateNotification> CertificateNotifications { get; set; }

    /// <summary>
    /// The offset-aware value lives only in memory. LastUsedDateUtc is the mapped column, and a
    /// null date round-trips as null.
    /// </summary>
    [NotMapped]
    public DateTimeOffset? LastUsedDate { get; set; }
    public DateTime? LastUsedDateUtc
    {
        get => LastUsedDate?.UtcDateTime;
        set => LastUsedDate = value.HasValue
            ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }

    [NotMapped]
    public DateTimeOffset ValidityStartDate { get; set; }
    public DateTime ValidityStartDateUtc
    {
        get => ValidityStartDate.UtcDateTime;
        // The incoming DateTime is wrapped with a zero offset, so values read from the column come
        // back as UTC.
        set => ValidityStartDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset ValidityEndDate { get; set; }
    public DateTime ValidityEndDateUtc
    {
        get => ValidityEndDate.UtcDateTime;
        set => ValidityEndDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DateOfLastKeyDeletionCheck { get; set; }
    public DateTime DateOfLastKeyDeletionCheckUtc
    {
        // A null check date is persisted as the BogusPastDate sentinel, which keeps the column
        // non-null. The setter maps that sentinel back to null, so "never checked" survives a
        // save-and-load round trip.
        get => DateOfLastKeyDeletionCheck?.UtcDateTime
            ?? Classes.Constants.BogusPastDate.UtcDateTime;
        set => DateOfLastKeyDeletionCheck = value != Classes.Constants.BogusPastDate.UtcDateTime
            ? new DateTimeOffset(value, TimeSpan.Zero) : null;
    }

    public bool IsKeyDeleted { get; set; }
}
