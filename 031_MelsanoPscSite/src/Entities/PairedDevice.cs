/*
 * Links one device to one certificate under a unique OTP client id, recording when the pairing was
 * made and, optionally, when it was last used.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Psc.Site.Entities;

public class PairedDevice
{
    public Guid Id { get; set; }

    /// <summary>
    /// The context gives this column a unique index across all device pairings.
    /// </summary>
    public Guid OtpClientId { get; set; }

    /// <summary>
    /// The context makes the device and certificate pair unique and cascades deletes from both of
    /// them.
    /// </summary>
    public Guid DeviceId { get; set; }
    public Device Device { get; set; }

    public Guid CertificateId { get; set; }
    public Certificate Certificate { get; set; }

    [NotMapped]
    public DateTimeOffset DatePaired { get; set; }
    public DateTime DatePairedUtc
    {
        get => DatePaired.UtcDateTime;
        set => DatePaired = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? LastUsedDate { get; set; }
    /// <summary>
    /// A null value means no last-use time has been set, and it persists as null.
    /// </summary>
    public DateTime? LastUsedDateUtc
    {
        get => LastUsedDate?.UtcDateTime;
        set => LastUsedDate = value.HasValue
            ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }
}
