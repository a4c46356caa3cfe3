/*
 * Links an external user id to an external meeting and a document, keeping the date in memory as
 * an offset and persisting it as UTC.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

public class MeetingExternalUserAssignment
{
    public Guid Id { get; set; }

    [Required]
    [MaxLength(200)]
    public string ExternalUserId { get; set; }

    public Guid DocumentId { get; set; }

    [Required]
    [MaxLength(150)]
    public string ExternalMeetingId { get; set; }

    [NotMapped]
    public DateTimeOffset Date { get; set; }

    /// <summary>
    /// A stored value is read back as UTC, so 14:00 becomes 14:00+00:00.
    /// </summary>
    public DateTime DateUtc
    {
        get => Date.UtcDateTime;
        set => Date = new DateTimeOffset(value, TimeSpan.Zero);
    }
}
