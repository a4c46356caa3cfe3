using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Evidence that the recipient received a notification, for example an IP address or a short text.
/// </summary>
public class NotificationEvidence
{
    /// <summary>
    /// Maximum length of text to be saved in database. Values passed containing more than this should be precuted with the string '(...)'.
    /// </summary>
    public const int MaxTextLength = 250;

    public Guid Id { get; set; }
    /// <summary>
    /// Type of the evidence.
    /// </summary>
    [NotMapped]
    public NotificationEvidenceTypes Type { get; set; }
    /// <summary>
    /// Code of the evidence type.
    /// </summary>
    [MaxLength(3)]
    [Required]
    public string TypeCode
    {
        // Only TypeCode is persisted; Type is rebuilt from it on load.
        get => EnumEncoding.GetCode(Type);
        set => Type = EnumEncoding.GetValue<NotificationEvidenceTypes>(value);
    }
    /// <summary>
    /// An IP Address (xxx.xxx.xxx.xxx) if the evidence happened on the web, it should be filled in this field.
    /// </summary>
    [MaxLength(50)]
    public string Ip { get; set; }
    /// <summary>
    /// Any complementary text of the evidence that won't fit on the other fields.
    /// </summary>
    [MaxLength(MaxTextLength)]
    public string Text { get; set; }

    public Guid NotificationId { get; set; }
    /// <summary>
    /// Each evidence belongs to exactly one notification through NotificationId.
    /// </summary>
    public Notification Notification { get; set; }

    /// <summary>
    /// Date of creation in the local timezone of the API server.
    /// </summary>
    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }
    /// <summary>
    /// Date evidence occurred in UTC.
    /// </summary>
    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        // Stored value is read as UTC, so CreationDate always reloads with a zero offset.
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }
}
