/*
 * Adds a list of violation strings to a failable response typed by the photo submission failure
 * reasons.
 */
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class SubmitVideoConferencePhotoResponse : FailableResponse<SubmitVideoConferencePhotoFailures>
    {
        public List<string> Violations { get; set; }
    }
}
