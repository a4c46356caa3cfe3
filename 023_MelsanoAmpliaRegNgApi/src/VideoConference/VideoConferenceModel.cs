/*
 * State of one video conference: creation, acceptance, end and agreement dates, the current action
 * step, a downloadable recording file and a subtitles URL.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class VideoConferenceModel
    {
        public Guid Id { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// UserHasAccepted is a plain bool, separate from the nullable UserAcceptanceDate, so the
        /// flag and the date are stored independently.
        /// </summary>
        public bool UserHasAccepted { get; set; }

        public DateTimeOffset? UserAcceptanceDate { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public VideoConferenceActionSteps? ActionStep { get; set; }

        public DateTimeOffset? AgreementAcceptanceDate { get; set; }

        /// <summary>
        /// File containing the video conference (downloadable).
        /// </summary>
        public FileModel File { get; set; }

        public string SubtitlesUrl { get; set; }
    }
}
