using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    /// <summary>
    /// Recording payload; link, timestamps and session id are required.
    /// </summary>
    public class VideoConferenceUploadedData
    {
        public List<VideoConferenceUploadedParticipant> Participants { get; set; }

        /// <summary>
        /// Carried as received and not validated here.
        /// </summary>
        public bool Share { get; set; }

        public string InitiatorId { get; set; }

        [Required]
        public string PreAuthenticatedLink { get; set; }

        /// <summary>
        /// Not required, unlike the timestamps, so it may arrive as 0.
        /// </summary>
        public long DurationSec { get; set; }

        /// <summary>
        /// Required has no effect on a long, which always holds a value; an absent value arrives as
        /// 0.
        /// </summary>
        [Required]
        public long StartTimestamp { get; set; }

        [Required]
        public long EndTimestamp { get; set; }

        /// <summary>
        /// A unique identifier for the recording session.
        /// An identifier can be generated for each recording request
        /// then included with each response.
        /// </summary>
        /// <remarks>
        /// It is good practice to generate a random string000 characters
        /// long and include that with your requests.This identifier is visible
        /// to participants and is used to identify video files in the case of
        /// multiple recording sessions for a single conference.
        /// </remarks>
        [Required]
        public string RecordingSessionId { get; set; }
    }
}
