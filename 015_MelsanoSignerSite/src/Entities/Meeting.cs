using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;
/// <summary>
/// Video meeting tied to a document; expiry depends on whether a recording exists.
/// </summary>
public class Meeting
{
    public Guid Id { get; set; }

    /// <summary>
    /// Date of the meeting in the local timezone of the API server.
    /// </summary>
    [NotMapped]
    public DateTimeOffset Date { get; set; }

    /// <summary>
    /// Date of the meeting in UTC
    /// </summary>
    public DateTime DateUtc
    {
        // Only DateUtc is persisted, so the offset of Date is lost on save and reloads as UTC.
        get => Date.UtcDateTime;
        // The stored value is read as UTC whatever its DateTime.Kind, giving an offset of zero.
        set => Date = new DateTimeOffset(value, TimeSpan.Zero);
    }

    /// <summary>
    /// Flag to indicate if there is a recording of this meeting.
    /// </summary>
    public bool HasRecording { get; set; }

    /// <summary>
    /// Flag to indicate if this meeting was deleted by one of the participants.
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// Flag to indicate if this meeting and its content (if any) should be deleted
    /// </summary>
    [NotMapped]
    public bool IsExpired
    {
        // A meeting without a recording expires 24 hours after Date, for example a meeting at
        // 10:00 is expired from 10:00 the next day; a meeting with a recording never expires here.
        get
        {
            //if no recording, check date (expires 24 hours after starting)
            if (!HasRecording)
                return (DateTimeOffset.Now - Date).TotalHours >= 24;
            //if recording, is not expired
            return false;
        }
    }

    /// <summary>
    /// Id of this meeting in the external video platform.
    /// </summary>
    [MaxLength(150)]
    public string ExternalMeetingId { get; set; }

    /// <summary>
    /// Id this meeting recording in Azure Blob Storage. If null and IsVideoCallRecorded is true, the recording has not completed yet.
    /// </summary>
    [MaxLength(200)]
    public string RecordingStorageId { get; set; }

    [MaxLength(200)]
    public string RecordingMimeType { get; set; }
    public Guid DocumentId { get; set; }
    public Document Document { get; set; }
}
