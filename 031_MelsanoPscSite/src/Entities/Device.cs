/*
 * A user's device with platform details, token keys, a messaging token and its certificate
 * pairings. Its last-used time is stored as a UTC column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Psc.Site.Entities;

public class Device
{
    public Guid Id { get; set; }

    /// <summary>
    /// Required owner. The context cascades a user's deletion to their devices, and the device's
    /// deletion then cascades to its pairings.
    /// </summary>
    public Guid UserId { get; set; }
    public User User { get; set; }

    [Required]
    [MaxLength(50)]
    public string Platform { get; set; }

    [MaxLength(50)]
    public string PlatformVersion { get; set; }

    [Required]
    [MaxLength(50)]
    public string PlatformDeviceId { get; set; }

    [Required]
    [MaxLength(200)]
    public string Name { get; set; }

    [Required]
    [MaxLength(200)]
    public string FriendlyName { get; set; }

    public List<PairedDevice> Pairings { get; set; }

    [MaxLength(80)]
    public string AccessTokenKey { get; set; }

    [MaxLength(80)]
    public string RefreshTokenKey { get; set; }

    [NotMapped]
    public DateTimeOffset LastUsedDate { get; set; }
    /// <summary>
    /// Unlike on pairings, this last-used date is not nullable, so a device without a set value
    /// persists DateTimeOffset's default.
    /// </summary>
    public DateTime LastUsedDateUtc
    {
        get => LastUsedDate.UtcDateTime;
        set => LastUsedDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [MaxLength(200)]
    public string CloudMessagingToken { get; set; }

    [MaxLength(2)]
    public string PreferredLanguageCode { get; set; }
}
