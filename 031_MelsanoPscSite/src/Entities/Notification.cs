/*
 * A queued message for a recipient, with its type, content and an optional subject, plus optional
 * links to a user, a certificate and another entity id. It records when it was created and,
 * optionally, a send date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Psc.Api;

namespace Melsano.Psc.Site.Entities;

public class Notification
{
    public Notification()
    {
        // New instances are stamped with the current time. When the entity is loaded, the stored
        // CreationDateUtc replaces that stamp.
        CreationDate = DateTimeOffset.Now;
    }

    public Guid Id { get; set; }

    [Required]
    public NotificationTypes Type { get; set; }

    [Required]
    public RecipientTypes RecipientType { get; set; }

    [Required]
    public string Recipient { get; set; }

    public string Subject { get; set; }

    [Required]
    public string Content { get; set; }

    public bool IsContentHtml { get; set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }
    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? SendDate { get; set; }
    /// <summary>
    /// A null send date round-trips as null, and any other value is read back as UTC.
    /// </summary>
    public DateTime? SendDateUtc
    {
        get => SendDate?.UtcDateTime;
        set => SendDate = value.HasValue
            ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
    }

    /// <summary>
    /// The user link is optional. When it is set, deleting that user cascades to the notification,
    /// as configured in the context.
    /// </summary>
    public Guid? UserId { get; set; }
    public User User { get; set; }

    public Guid? CertificateId { get; set; }
    public Certificate Certificate { get; set; }
    public Guid? EntityId { get; set; }
}
