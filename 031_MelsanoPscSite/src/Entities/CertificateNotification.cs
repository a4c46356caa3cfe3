using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;
using Melsano.Spa.Engine;

namespace Melsano.Psc.Site.Entities;

/// <summary>
/// A notification tied to one certificate, with its status and action type persisted as short
/// string codes, plus a creation date and an optional expiry date.
/// </summary>
public class CertificateNotification
{
    public CertificateNotification()
    {
        // New instances are stamped with the current time. When EF Core loads a row, it sets
        // CreationDateUtc after the constructor, which replaces this stamp with the stored value.
        CreationDate = DateTimeOffset.Now;
    }

    public Guid Id { get; set; }

    public Guid CertificateId { get; set; }
    public Certificate Certificate { get; set; }

    [Required]
    public string Name { get; set; }

    [Required]
    public string Details { get; set; }

    [NotMapped]
    public CertificateNotificationStatus Status { get; set; }
    [Required]
    [MaxLength(9)]
    public string StatusCode
    {
        // Status itself is not mapped. The column holds the code from EnumEncoding, and assigning
        // a code decodes it back into Status.
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<CertificateNotificationStatus>(value);
    }

    public Guid ActionId { get; set; }

    [NotMapped]
    public CertificateNotificationActionTypes ActionType { get; set; }
    [Required]
    [MaxLength(16)]
    public string ActionTypeCode
    {
        get => EnumEncoding.GetCode(ActionType);
        // Like StatusCode, the action type is kept as an enum in memory and as a code string in
        // the column.
        set => ActionType = EnumEncoding.GetValue<CertificateNotificationActionTypes>(value);
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }
    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? ExpirationDate { get; set; }
    public DateTime? ExpirationDateUtc
    {
        get => ExpirationDate?.UtcDateTime;
        // A null expiry is persisted as null, and any other value is treated as UTC.
        set => ExpirationDate = value.HasValue
            ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }
}
