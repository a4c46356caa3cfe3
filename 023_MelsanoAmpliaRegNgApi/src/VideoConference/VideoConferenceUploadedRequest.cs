/*
 * Incoming upload notification envelope. SessionId and Data are required. The idempotency key,
 * customer and app ids, event type and Fqn may be absent, and Timestamp defaults to 0.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class VideoConferenceUploadedRequest
    {
        public string IdempotencyKey { get; set; }

        public string CustomerId { get; set; }

        public string AppId { get; set; }

        public string EventType { get; set; }

        [Required]
        public string SessionId { get; set; }

        public long Timestamp { get; set; }

        public string Fqn { get; set; }

        [Required]
        public VideoConferenceUploadedData Data { get; set; }
    }
}
