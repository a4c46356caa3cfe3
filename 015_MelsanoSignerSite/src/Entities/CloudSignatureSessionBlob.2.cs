using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;
/// <summary>
/// Only ExpiresAtUtc is stored; ExpiresAt is rebuilt from it with a zero offset, so any original
/// offset is lost, though the instant is kept.
/// </summary>
public class CloudSignatureSessionBlob
{
    /// <summary>
    /// Session id.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Subscription Id.
    /// </summary>
    public Guid SubscriptionId { get; set; }

    /// <summary>
    /// Session expires at.
    /// </summary>
    [NotMapped]
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Session expires at. Data base column
    /// </summary>
    public DateTime ExpiresAtUtc { get => ExpiresAt.UtcDateTime; set => ExpiresAt = new(value, TimeSpan.Zero); }
}
